/*
 * Stat event marking a change of level, carrying the level's name along with its level and region
 * ids.
 */
using System;

namespace Melbetix.SuperLucky.StatTracking
{
    [Serializable]
    public class LevelChangedStatEvent : BaseGameStat
    {
        public string LevelName { get; private set; }

        public LevelChangedStatEvent(string levelId, string regionId, string levelName) : base(levelId, regionId)
        {
            LevelName = levelName;
        }

        public override string RootStatKey
        {
            get { return "LevelChanged"; }
        }

        /// <summary>
        /// Each level change stays a separate event and never merges, not even with an identical
        /// one.
        /// </summary>
        public override bool CanMergeWith(IStatEvent statEventToMergeWith)
        {
            return false;
        }
    }
}
