using System.Collections.Generic;
using Melbetix.SuperLucky.Events;

namespace Melbetix.SuperLucky.QuestSystem
{
    // Keeps the state of every quest by name and applies the quest events sent to it: a set of progress, or a
    // count of items added (which starts the quest).
    public class QuestManager
    {
        private static QuestManager _instance;
        private readonly Dictionary<string, QuestInfo> _quests = new Dictionary<string, QuestInfo>();

        public static QuestManager Instance
        {
            get { return _instance ?? (_instance = new QuestManager()); }
        }

        public bool ShouldReloadQuests { get; set; }

        public QuestInfo GetQuest(string questName)
        {
            QuestInfo info;
            if (!_quests.TryGetValue(questName, out info))
            {
                info = new QuestInfo { QuestName = questName };
                _quests[questName] = info;
            }
            return info;
        }

        public void SendEvent(QuestEvent questEvent)
        {
            QuestInfo info = GetQuest(questEvent.QuestName);
            if (questEvent.SetQuestProgress)
            {
                info.Progress = questEvent.QuestProgress;
            }
            else
            {
                info.ItemCount += questEvent.QuestProgressDelta;
                if (info.Progress == QuestInfo.QuestProgressInfo.NotStarted)
                {
                    info.Progress = QuestInfo.QuestProgressInfo.InProgress;
                }
            }
        }

        public void ClearQuestData()
        {
            _quests.Clear();
        }
    }
}
