/*
 * Adds each score event to a running per-level current score. It then reads that total back to
 * update the per-level high score. Events of other types are ignored.
 */
using static Melbetix.SuperLucky.Records.RecordStatManager.StatStorage;

namespace Melbetix.SuperLucky.StatTracking
{
    public class ScoreGameStatEventProcessor : BaseGameStatEventProcessor
    {
        public const string CurrentScoreKey = "CurrentScore";
        public const string HighScoreKey = "HighScore";

        public ScoreGameStatEventProcessor(StatTracker statTracker) : base(statTracker)
        {
            
        }

        public override void Process(IStatEvent statEvent, string id = "")
        {
            ScoreStatEvent statLog = statEvent as ScoreStatEvent;
            if (statLog != null)
            {
                string levelKey = GetLevelKey(statLog);
                string scoreKey = levelKey + "." + CurrentScoreKey;
                
                Tracker.UpdateStat(scoreKey,
                    statLog.Score,
                    UpdateType.Sum);
                
                // Reading the stored value back after the Sum, instead of using the event's own
                // score, makes the high score follow the accumulated total: a current score of 40
                // plus an event of 10 gives 50, and 50 is what gets passed to the Max update.
                float currentScore = Tracker.GetStatValue(scoreKey);
                
                Tracker.UpdateStat(levelKey + "." + HighScoreKey,
                    currentScore,
                    UpdateType.Max);
            }
        }
    }
}
