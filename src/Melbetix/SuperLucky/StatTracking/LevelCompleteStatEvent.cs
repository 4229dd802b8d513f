/*
 * Carries a level completion time with level and region ids under the LevelComplete root key. A
 * pending event of the same type can absorb another by keeping the smaller time.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.StatTracking
{
    [System.Serializable]
    public class LevelCompleteStatEvent : BaseGameStat
    {
        public float CompletionTime { get; private set; }

        public LevelCompleteStatEvent(float time = 0f, string levelId = "", string regionId = "") : base(levelId, regionId)
        {
            CompletionTime = time;
        }

        public override string RootStatKey
        {
            get { return "LevelComplete";}
        }

        public override void MergeWith(IStatEvent statEventToMergeWith)
        {
            LevelCompleteStatEvent statToMergeWith = statEventToMergeWith as LevelCompleteStatEvent;
            if (statToMergeWith == null) return;
            // The result is written into the argument, not into this instance: merging an event of
            // 42.5 into a target holding 38 leaves the target at 38.
            statToMergeWith.CompletionTime = Mathf.Min(statToMergeWith.CompletionTime, CompletionTime);
        }

        public override void DebugLog()
        {
        }
    }
}
