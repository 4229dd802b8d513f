/*
 * Describes a change to a named quest in one of two forms: the first constructor carries an event
 * id and a progress delta with SetQuestProgress false, and the second carries a whole progress
 * value with SetQuestProgress true.
 */
using Melbetix.SuperLucky.QuestSystem;

namespace Melbetix.SuperLucky.Events
{
    public class QuestEvent
    {
        public string UniqueEventId;
        public string QuestName;
        public QuestInfo.QuestProgressInfo QuestProgress;
        public int QuestProgressDelta;
        public bool SetQuestProgress;

        public QuestEvent(string uniqueEventId, string questName, int questProgressDelta)
        {
            UniqueEventId = uniqueEventId;
            QuestName = questName;
            QuestProgressDelta = questProgressDelta;
            SetQuestProgress = false;
        }

        /// <summary>
        /// Leaves UniqueEventId null and QuestProgressDelta zero, so readers must branch on
        /// SetQuestProgress.
        /// </summary>
        public QuestEvent(string questName, QuestInfo.QuestProgressInfo questProgress)
        {
            SetQuestProgress = true;
            QuestName = questName;
            QuestProgress = questProgress;
        }
    }
}
