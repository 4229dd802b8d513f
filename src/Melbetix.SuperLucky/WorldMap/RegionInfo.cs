/*
 * Builds the level catalogue for one region from the LevelMeta assets in that region's resource
 * subfolder. The constructor keeps the assets' LevelInfo objects in load order for indexed access.
 * It also maps them by scene name, ignoring case, for lookup by name. GetRegionHubLevel scans the
 * ordered list for the hub level.
 */
using System;
using System.Collections.Generic;

namespace Melbetix.SuperLucky.WorldMap
{
    public class RegionInfo
    {
        private string  _region;
        public string   Region { get { return _region; } }

        private const   string  RegionHubPostfix = "_hub";

        private Dictionary<string, LevelInfo>   _levelInfo = new Dictionary<string, LevelInfo>(StringComparer.OrdinalIgnoreCase);

        private List<LevelInfo>                 _levelInfoList = new List<LevelInfo>();

        public RegionInfo( string region )
        {
            _region = region;

            var levelMetaInfo = WorldMap.LevelMeta.LoadAllInSubDirectory(_region);

            for( int i = 0; i < levelMetaInfo.Length; i++ )
            {
                // Null entries are skipped, so LevelInfoCount counts only assets that actually
                // loaded.
                if( levelMetaInfo[i] != null )
                    _levelInfoList.Add( levelMetaInfo[i].LevelInfo );
            }

            foreach( var levelInfo in _levelInfoList )
            {
                if (string.IsNullOrEmpty(levelInfo.Scene))
                    continue;
                // Levels without a scene stay in the list but not in the map. When a scene name
                // repeats, the indexer overwrites, so the last level wins.
                _levelInfo[levelInfo.Scene] = levelInfo;
            }
        }

        public int          LevelInfoCount { get { return _levelInfoList.Count; } }

        public LevelInfo    GetLevelInfoAt( int index )
        {
            return _levelInfoList[index];
        }

        public LevelInfo    GetLevelInfo( string levelName )
        {
            // Null or empty names return null at once; unknown names return null through
            // TryGetValue.
            if (string.IsNullOrEmpty(levelName))
                return null;

            LevelInfo   returnInfo;
            _levelInfo.TryGetValue( levelName, out returnInfo );

            return returnInfo;
        }

        public LevelInfo    GetRegionHubLevel()
        {
            foreach( LevelInfo levelInfo in _levelInfoList )
            {
                // Matches "_hub" anywhere in the scene name, not only at the end, and the first
                // match in load order wins.
                int index = levelInfo.Scene.IndexOf( RegionHubPostfix, StringComparison.OrdinalIgnoreCase );
                if(  index >= 0 )
                return levelInfo;
            }

            return null;
        }
    }
}
