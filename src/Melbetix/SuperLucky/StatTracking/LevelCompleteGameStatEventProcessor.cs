/*
 * Turns a level-complete stat event into two per-level stats, with keys made by appending LastTime
 * or BestTime to the level key. Both stats are given the same completion time. Events of any other
 * type are ignored.
 */
using static Melbetix.SuperLucky.Records.RecordStatManager.StatStorage;

namespace Melbetix.SuperLucky.StatTracking
{
    public class LevelCompleteGameStatEventProcessor : BaseGameStatEventProcessor
    {
        public const string LastTimeKey = "LastTime";
        public const string BestTimeKey = "BestTime";

        public LevelCompleteGameStatEventProcessor(StatTracker statTracker) : base(statTracker)
        {
            
        }

        public override void Process(IStatEvent statEvent, string id = "")
        {
            LevelCompleteStatEvent statLog = statEvent as LevelCompleteStatEvent;
            if (statLog != null)
            {
                // The last time is written with Replace on every completion, while the next call
                // passes the same value with Min for the best time.
                Tracker.UpdateStat(GetLevelKey(statLog) + "." + LastTimeKey,
                    statLog.CompletionTime,
                    UpdateType.Replace);
                Tracker.UpdateStat(GetLevelKey(statLog) + "." + BestTimeKey,
                    statLog.CompletionTime,
                    UpdateType.Min);
            }
        }
    }
}
