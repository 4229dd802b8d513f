/*
 * Posted events wait in a pending list until OnFinishedCheckpoint or OnFinishedLevel hands each
 * one to the processor registered for its exact runtime type; ForcePostStatEvent skips the wait.
 * Each processor is given this tracker when it is built. UpdateStat and GetStatValue choose
 * between the profile's disk stats and the current level's run stats.
 */
using System;
using System.Collections.Generic;
using Melbetix.SuperLucky.Records;
using Melbetix.Unity.Debug;

namespace Melbetix.SuperLucky.StatTracking
{
    // Collects stat events during play, merging like ones, and hands them to their processors when a checkpoint or a
    // level is finished; a lost life drops the events that do not outlast a death. Processors write the stats into the
    // profile's disk stats, or into the current level's run stats when they are not to be kept.
    public class StatTracker : IStatTracker
    {
        private readonly List<IStatEvent> _pending = new List<IStatEvent>();
        /// <summary>
        /// Keyed by exact type, so an event of any other type, including a subclass, finds no
        /// processor and is dropped without notice.
        /// </summary>
        private readonly Dictionary<Type, BaseGameStatEventProcessor> _processors;

        public StatTracker()
        {
            _processors = new Dictionary<Type, BaseGameStatEventProcessor>
            {
                { typeof(EnemyDefeatedStatEvent), new EnemyDefeatedGameStatEventProcessor(this) },
                { typeof(LevelCompleteStatEvent), new LevelCompleteGameStatEventProcessor(this) },
                { typeof(ScoreStatEvent), new ScoreGameStatEventProcessor(this) },
                { typeof(SequencedCollectibleStatEvent), new SequencedCollectibleGameStatEventProcessor(this) }
            };
        }

        public void PostStatEvent(IStatEvent statEvent)
        {
            if (statEvent == null)
            {
                return;
            }
            // Only the first pending event of the same runtime type that accepts the merge is
            // used. MergeWith is then called on the new event, and the method returns without
            // adding that event to the list.
            foreach (IStatEvent pending in _pending)
            {
                if (pending.GetType() == statEvent.GetType() && pending.CanMergeWith(statEvent))
                {
                    statEvent.MergeWith(pending);
                    return;
                }
            }
            _pending.Add(statEvent);
        }

        public void ForcePostStatEvent(IStatEvent statEvent, string id)
        {
            // Processed at once with the given id, skipping both the pending list and the merging
            // in PostStatEvent.
            Process(statEvent, id);
        }

        public void OnFinishedCheckpoint()
        {
            ProcessPending();
        }

        public void OnFinishedLevel()
        {
            ProcessPending();
        }

        public void OnLifeLost()
        {
            // Events that persist stay pending for the next checkpoint or level end; the rest are
            // dropped.
            _pending.RemoveAll(e => !e.PersistsAfterDeath());
        }

        public void OnAllLivesLost()
        {
            // Every pending event is dropped, including those that persist after a death.
            _pending.Clear();
        }

        public void UpdateStat(string key, float value, RecordStatManager.StatStorage.UpdateType updateType, bool saveToProfile = true)
        {
            // saveToProfile true writes into the profile's disk stats and false into the current
            // level's run stats; if that stat manager is not loaded, a warning is logged and
            // nothing changes.
            RecordStatManager.StatStorage storage = GetStorage(saveToProfile);
            if (storage != null)
            {
                storage.UpdateStat(key, value, updateType);
            }
        }

        public float GetStatValue(string key, bool saveToProfile = true)
        {
            RecordStatManager.StatStorage storage = GetStorage(saveToProfile);
            // Returns 0 when no stat manager is loaded.
            return storage != null ? storage.GetStat(key) : 0f;
        }

        private static RecordStatManager.StatStorage GetStorage(bool profile)
        {
            SuperLuckyRecordManager records = SuperLuckyRecordManager.Instance;
            // A missing record manager and a missing stat manager both lead to the warning below.
            RecordStatManager manager = records == null ? null : profile ? records.ProfileStatManager : records.CurrentLevelStatManager;
            if (manager == null)
            {
                DebugMelbetix.LogWarning("StatTracker: no " + (profile ? "profile" : "level") + " stats loaded");
                return null;
            }
            return profile ? manager.DiskStats : manager.RunStats;
        }

        private void ProcessPending()
        {
            // The list is copied and cleared before processing, so an event posted during
            // processing lands in the fresh pending list instead of changing the list being
            // iterated, which would throw.
            var events = new List<IStatEvent>(_pending);
            _pending.Clear();
            foreach (IStatEvent statEvent in events)
            {
                Process(statEvent, "");
            }
        }

        private void Process(IStatEvent statEvent, string id)
        {
            BaseGameStatEventProcessor processor;
            if (statEvent != null && _processors.TryGetValue(statEvent.GetType(), out processor))
            {
                statEvent.Process(processor, id);
            }
        }
    }
}
