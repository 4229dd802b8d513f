/*
 * Stat event for distance burrowed within one level and region. Two such events with equal LevelId
 * and RegionId can merge. MergeWith adds this event's distance into the argument, so 3 merged into
 * 10 leaves the argument at 13.
 */
using System;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Config;

namespace Melbetix.SuperLucky.StatTracking
{
    [Serializable]
    public class DistanceBurrowedStatEvent : BaseGameStat
    {
        public int DistanceBurrowed;

        public DistanceBurrowedStatEvent(int distanceBurrowed, string levelId, string regionId) : base(levelId, regionId)
        {
            levelId = LevelId;
            regionId = RegionId;
            DistanceBurrowed = distanceBurrowed;
        }

        public override string RootStatKey
        {
            get { return "DistanceBurrowed"; }
        }

        /// <summary>
        /// The type check comes first because the base check accepts any BaseGameStat with matching
        /// ids.
        /// </summary>
        public override bool CanMergeWith(IStatEvent statEventToMergeWith)
        {
            var distanceBurrowedEvent = statEventToMergeWith as DistanceBurrowedStatEvent;
            if (distanceBurrowedEvent == null)
            {
                return false;
            }

            return base.CanMergeWith(statEventToMergeWith);
        }

        public override void MergeWith(IStatEvent statEventToMergeWith)
        {
            DistanceBurrowedStatEvent distanceBurrowedEvent = statEventToMergeWith as DistanceBurrowedStatEvent;

            if (distanceBurrowedEvent == null)
            {
                return;
            }

            distanceBurrowedEvent.DistanceBurrowed += this.DistanceBurrowed;
        }

        public override void DebugLog()
        {
        }
    }
}
