/*
 * Shared base for game stat events tied to a level and a region. Process hands the event to a
 * processor. By default, merging is allowed only with another BaseGameStat whose LevelId and
 * RegionId are equal. Here MergeWith and DebugLog do nothing and PersistsAfterDeath returns false.
 */
using Melbetix.Unity.Config;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Core;
using Melbetix.Core.Debug;

namespace Melbetix.SuperLucky.StatTracking
{
    public abstract class BaseGameStat : IStatEvent
    {
        public BaseGameStat(string levelId, string regionId)
        {
            LevelId = levelId;
            RegionId = regionId;
        }

        public string LevelId { get; private set; }
        public string RegionId { get; private set; }
        /// <summary>
        /// Processors build their level, region and global stat keys from this prefix.
        /// </summary>
        public abstract string RootStatKey { get; }

        public void Process(IStatEventProcessor eventProcessor, string id = "")
        {
            eventProcessor.Process(this, id);
        }

        public virtual bool CanMergeWith(IStatEvent statEventToMergeWith)
        {
            var baseGameEvent = statEventToMergeWith as BaseGameStat;
            if (baseGameEvent == null)
            {
                return false;
            }

            // This is string equality, so two null ids count as a match.
            return baseGameEvent.LevelId == LevelId && baseGameEvent.RegionId == RegionId;
        }

        public virtual void MergeWith(IStatEvent statEventToMergeWith)
        {
        }

        public virtual void DebugLog()
        {
        }

        public virtual bool PersistsAfterDeath()
        {
            return false;
        }
    }
}
