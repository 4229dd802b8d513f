/*
 * Base for processors that turn BaseGameStat events into stat keys and write them through the
 * StatTracker given to the constructor. Process does nothing here; subclasses override it and
 * build keys with these helpers.
 */
using Melbetix.SuperLucky.Records;
using static Melbetix.SuperLucky.Records.RecordStatManager;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Config;
using Melbetix.Core.Debug;

namespace Melbetix.SuperLucky.StatTracking
{
    public abstract class BaseGameStatEventProcessor : IStatEventProcessor
    {
        private StatTracker _statTracker = null;

        protected BaseGameStatEventProcessor(StatTracker statTracker)
        {
            _statTracker = statTracker;
        }

        protected StatTracker Tracker
        {
            get { return _statTracker; }
        }

        public virtual void Process(IStatEvent statEvent, string id = "")
        {
        }

        /// <summary>
        /// With root "R" and LevelId "L" this gives "R.L"; a null or empty LevelId leaves just "R".
        /// </summary>
        protected string GetLevelKey(BaseGameStat baseGameStat)
        {
            string levelKey = baseGameStat.RootStatKey;
            if (!string.IsNullOrEmpty(baseGameStat.LevelId))
            {
                levelKey += "." + baseGameStat.LevelId;
            }
            return levelKey;
        }

        protected string GetRegionKey(BaseGameStat baseGameStat)
        {
            // There is no empty check here: a null RegionId gives "R.", dot included.
            return baseGameStat.RootStatKey + "." + baseGameStat.RegionId;
        }

        protected string GetGlobalKey(BaseGameStat baseGameStat)
        {
            return baseGameStat.RootStatKey;
        }
    }
}
