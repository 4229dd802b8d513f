namespace Melbetix.SuperLucky.QuestSystem
{
    // What the game knows of one quest: how far it has got and how many of its items are in.
    public class QuestInfo
    {
        public enum QuestProgressInfo
        {
            NotStarted,
            InProgress,
            Satisfied,
            Completed
        }

        public string QuestName;
        public QuestProgressInfo Progress;
        public int ItemCount;
    }
}
