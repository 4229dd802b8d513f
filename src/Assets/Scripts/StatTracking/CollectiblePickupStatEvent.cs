/*
 * Stat event for collectibles of one type picked up in a level and region, with a count so that
 * repeated pickups can be folded together. A merge is allowed only with another event of the same
 * type, level and region. MergeWith then adds this event's Count into the argument, which holds
 * the running total.
 */
using System;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Config;

namespace Melbetix.SuperLucky.StatTracking
{
    [Serializable]
    public class CollectiblePickedUpStatEvent : BaseGameStat
    {
        public enum CollectibleType
        {
            Coin,
            BigCoin,
            Present,
            Shamrock,
            PointsGem,
            Heart,
            Life,
        }

        public CollectibleType Type;
        public int Count;

        public CollectiblePickedUpStatEvent(CollectibleType type, string levelId, string regionId, int count) : base (levelId, regionId)
        {
            Type = type;
            Count = count;
        }

        public override string RootStatKey
        {
            get { return "CollectiblePickedUp"; }
        }

        public override bool CanMergeWith(IStatEvent statEventToMergeWith)
        {
            var collectibleTypeStat = statEventToMergeWith as CollectiblePickedUpStatEvent;
            if (collectibleTypeStat == null)
            {
                return false;
            }

            // Type is compared first; the base check then requires matching LevelId and RegionId.
            return Type == collectibleTypeStat.Type && base.CanMergeWith(statEventToMergeWith);
        }

        public override void MergeWith(IStatEvent statEventToMergeWith)
        {
            CollectiblePickedUpStatEvent collectibleTypeStat = statEventToMergeWith as CollectiblePickedUpStatEvent;

            if (collectibleTypeStat == null)
            {
                return;
            }

            // Merging an event with Count 2 into one with Count 5 leaves the argument at 7; this
            // event is unchanged.
            collectibleTypeStat.Count += this.Count;
        }

        public override void DebugLog()
        {
        }
    }
}
