using Melbetix.Core.Debug;

namespace Melbetix.SuperLucky.StatTracking
{
    // A stat event posted to the tracker; like events may merge before they are processed.
    public interface IStatEvent
    {
        void Process(IStatEventProcessor eventProcessor, string id = "");
        bool CanMergeWith(IStatEvent statEventToMergeWith);
        void MergeWith(IStatEvent statEventToMergeWith);
        bool PersistsAfterDeath();
        void DebugLog();
    }

    // Collects stat events during play and commits them at checkpoints, level ends and life losses.
    public interface IStatTracker
    {
        void PostStatEvent(IStatEvent statEvent);
        void ForcePostStatEvent(IStatEvent statEvent, string id);
        void OnFinishedCheckpoint();
        void OnFinishedLevel();
        void OnLifeLost();
        void OnAllLivesLost();
    }
}
