/*
 * Records a sequenced collectible pickup at level, region and global scope, then reports it to
 * telemetry. The stat suffix joins the kind and the sequence index, and the same Count is summed
 * under all three scope keys. The telemetry event receives that suffix and the caller's id, which
 * defaults to an empty string.
 */
using static Melbetix.SuperLucky.Records.RecordStatManager.StatStorage;
using Melbetix.SuperLucky.Telemetry;

namespace Melbetix.SuperLucky.StatTracking
{
    public class SequencedCollectibleGameStatEventProcessor : BaseGameStatEventProcessor
    {
        public SequencedCollectibleGameStatEventProcessor(StatTracker statTracker) : base(statTracker)
        {
        }

        public override void Process(IStatEvent statEvent, string id = "")
        {
            SequencedCollectibleStatEvent statLog = statEvent as SequencedCollectibleStatEvent;
            if (statLog != null)
            {
                // Concatenating an enum gives its member name, so a Lucky pickup at index 2
                // produces the suffix Lucky.2.
                string statKey = statLog.Type + "." + statLog.SequenceIdx;
                
                Tracker.UpdateStat(GetLevelKey(statLog) + "." + statKey,
                    statLog.Count,
                    UpdateType.Sum);
                
                Tracker.UpdateStat(GetRegionKey(statLog) + "." + statKey,
                    statLog.Count,
                    UpdateType.Sum);
                
                Tracker.UpdateStat(GetGlobalKey(statLog) + "." + statKey,
                    statLog.Count,
                    UpdateType.Sum);
                
                TelemetryClientWrapper.ItemCollectedEvent itemCollectedEvent = new TelemetryClientWrapper.ItemCollectedEvent();
                itemCollectedEvent.SetValues(statKey,id);
                TelemetryClientWrapper.FireEvent(itemCollectedEvent);
            }
        }
    }
}
