/*
 * Builds an in-memory catalogue of regions, levels and shamrock totals from resource assets when
 * constructed, then answers queries about the current level, region and progress. The constructor
 * creates a RegionInfo and a shamrock counter per listed region and caches LevelMeta assets by
 * scene name. It then gathers main levels across regions in list order and sums their shamrocks
 * into the overall maximum. Most "current" queries derive the region from
 * CheckpointManager.ActiveLevelName by scanning the regions, and scene loads go through GameHook
 * with the request origin mapped to a load type.
 */
using System;
using System.Collections.Generic;
using Melbetix.SuperLucky.Gameplay;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Melbetix.SuperLucky.WorldMap
{
    using Scene = UnityEngine.SceneManagement.Scene;
    public class WorldMapManager : IWorldMapManager
    {
        /// <summary>
        /// Per-region counter: collected only grows through IncrementRegionShamrockCount, which
        /// caps it at total.
        /// </summary>
        private class ShamrockPair
        {
            public int collected;
            public int total;

            public ShamrockPair(int col = 0, int tot = 0)
            {
                collected = col;
                total = tot;
            }
        };

        /// <summary>
        /// Static and not const, so it is shared by all instances; it names the scene treated as
        /// the world map in loads and current-scene checks.
        /// </summary>
        public static string WorldMapSceneName = "LoginScreen";
        /// <summary>
        /// Returned when no region contains a level; LoadLevelMetaData checks for it to decide
        /// whether to prefix a region folder.
        /// </summary>
        public const string InvalidRegionString = "NoRegion";
        /// <summary>
        /// Region map scenes are named region plus this suffix, and the display-name logic strips
        /// it off again to recover the region.
        /// </summary>
        private const string RegionMapPostfix = "_Book";
        private const string InvalidLevelString = "NoLevel";
        /// <summary>
        /// Static, so the latest hub outlives any single instance; while empty, GetLatestHubScene
        /// falls back to a fixed default.
        /// </summary>
        private static string _latestHubScene;
        private int _maximumShamrocks;
        private int[] _regionTotalShamrocks;
        /// <summary>
        /// Keys compare ignoring case, so region IDs given to lookups need not match the asset's
        /// casing.
        /// </summary>
        private Dictionary<string, RegionInfo> _regions = new Dictionary<string, RegionInfo>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, ShamrockPair> _shamrockRegionTracker = new Dictionary<string, ShamrockPair>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Main levels of every region, in region-list order and then level order within each
        /// region; GetNextMainLevelName uses this order to find a successor.
        /// </summary>
        private List<LevelInfo> _mainLevels = new List<LevelInfo>();

        /// <summary>
        /// Uses the default case-sensitive comparer, unlike the region dictionaries, so
        /// GetCachedMetaData needs the exact scene name.
        /// </summary>
        private Dictionary<string, LevelMeta> _levelMetaMap = new Dictionary<string, LevelMeta>();

        public WorldMapManager()
        {
            // Region names come from this asset; when it does not load, the block below is skipped
            // and no regions or counters are created.
            var regionList = Resources.Load<RegionList>("Prefabs/LevelMeta/Worlds");

            // load data from pre-built meta game object
            if (regionList != null)
            {
                _regionTotalShamrocks = new int[regionList.Regions.Length];
                for (int i = 0; i < regionList.Regions.Length; ++i)
                {
                    string regionName = regionList.Regions[i];
                    RegionInfo region = new RegionInfo(regionName);
                    ShamrockPair shamrocks = new ShamrockPair(0, 0);
                    // Only main levels add to the region total, so non-main levels never raise the
                    // cap.
                    shamrocks.total = GetRegionTotalShamrockCount_Internal(region);
                    // Dictionary.Add throws on a repeated key, so the region list must not name a
                    // region twice, even with different casing.
                    _regions.Add(regionName, region);
                    _shamrockRegionTracker.Add(region.Region, shamrocks);

                    LevelMeta[] assets = Resources.LoadAll<LevelMeta>("Prefabs/LevelMeta/" + regionName);
                    for (int k = 0; k < assets.Length; ++k)
                    {
                        string sceneName = assets[k].LevelInfo.Scene;

                        // let's ignore dups, quite merging gems can have dups (only 1)
                        if (_levelMetaMap.ContainsKey(sceneName))
                            continue;
                        _levelMetaMap[sceneName] = assets[k];
                    }
                }
            }

            GetMainLevelsOfRegions(regionList);

            // Must run after GetMainLevelsOfRegions because it sums _mainLevels; for example, main
            // levels with 3, 5 and 2 shamrocks give 10.
            _maximumShamrocks = GetMaximumShamrockCount_Internal();
        }

        #region IWorldMapManager
        /// <summary>
        /// Returns the scene of the main level after the completed one, or null when the level is
        /// unknown, not a main level, or the last main level; for example, with main levels A, B,
        /// C, completing B gives C and completing C gives null.
        /// </summary>
        public string GetNextMainLevelName(string completedLevelName)
        {
            LevelInfo currentLevel = GetLevelInfo(completedLevelName);
            LevelInfo nextLevel = null;


            if (currentLevel == null)
                return null;
            
            string nextScene = currentLevel.Scene;
            string nextMainScene = null;

            if (currentLevel != null)
            {
                // Position in the cross-region main-level order; -1 means the level is not a main
                // level.
                var currentIndex = _mainLevels.FindIndex((LevelInfo test) => test == currentLevel);

                // not found
                if (currentIndex == -1)
                    return null;

                if (currentIndex < _mainLevels.Count - 1)
                {
                    nextLevel = _mainLevels[currentIndex + 1];
                    nextMainScene = nextLevel.Scene;
                }
            }

            return nextMainScene;
        }

        /// <summary>
        /// For example, region "Forest" loads the scene "Forest_Book".
        /// </summary>
        public void LoadRegionMapLevel(string region, LoadMapRequestOrigin origin)
        {
            LoadLevel(region + RegionMapPostfix, origin);
        }

        public void LoadWorldMapLevel(LoadMapRequestOrigin origin)
        {
            LoadLevel(WorldMapSceneName, origin);
        }

        public void LoadLevel(string levelName, LoadMapRequestOrigin origin)
        {
            // The origin only selects the load type; the scene name is passed through unchanged.
            GameHook.Instance.LoadScene(levelName, GetLoadTypeFromOrigin(origin));
        }

        public Dictionary<string, RegionInfo> GetAllRegionInfos()
        {
            // Returns the live dictionary, so callers that modify it change this manager's region
            // data.
            return _regions;
        }

        public string GetCurrentLevelDisplayName()
        {
            return GetCurrentLevelDisplayName_Internal();
        }

        public string GetCurrentLevelId()
        {
            return GetCurrentLevelId_Internal();
        }

        public string GetCurrentRegionId()
        {
            return GetCurrentRegion_Internal();
        }

        public LevelInfo GetCurrentLevelInfo()
        {
            return GetLevelInfoFromCurrentlyLoadedScenes();
        }

        public LevelInfo GetCurrentRegionHubLevelInfo()
        {
            RegionInfo currentRegion = GetCurrentLevelRegionInfo();
            return currentRegion != null ? currentRegion.GetRegionHubLevel() : null;
        }

        public LevelInfo GetLevelInfo(string levelName)
        {
            return GetLevelInfo_Internal(levelName);
        }

        public LevelInfo GetLevelInfoAt(int idx)
        {
            RegionInfo currentRegion = GetCurrentLevelRegionInfo();
            return currentRegion != null ? currentRegion.GetLevelInfoAt(idx) : null;
        }

        public int GetLevelCount()
        {
            RegionInfo currentRegion = GetCurrentLevelRegionInfo();
            return currentRegion != null ? currentRegion.LevelInfoCount : 0;
        }

        /// <summary>
        /// Returns -1 for an unknown region, which callers must tell apart from a region holding
        /// zero shamrocks.
        /// </summary>
        public int GetRegionTotalShamrockCount(string regionID)
        {
            ShamrockPair region_count;
            if (_shamrockRegionTracker.TryGetValue(regionID, out region_count))
                return _shamrockRegionTracker[regionID].total;
            return -1;
        }

        public int GetMaximumShamrockCount()
        {
            return _maximumShamrocks;
        }

        public int GetRegionCollectedShamrockCount(string regionID)
        {
            ShamrockPair collection;
            if (_shamrockRegionTracker.TryGetValue(regionID, out collection))
                return _shamrockRegionTracker[regionID].collected;
            return -1;
        }

        /// <summary>
        /// Unknown regions are ignored, and collected stops at total; for example, a total of 5
        /// with 5 collected stays at 5.
        /// </summary>
        public void IncrementRegionShamrockCount(string regionID)
        {
            ShamrockPair currentShamrocks;
            if (_shamrockRegionTracker.TryGetValue(regionID, out currentShamrocks))
            {
                if (currentShamrocks.collected < currentShamrocks.total)
                    _shamrockRegionTracker[regionID].collected += 1;
            }
        }

        /// <summary>
        /// Sums only over the current region, skipping gate and story levels; null metadata counts
        /// as one mode and no presents.
        /// </summary>
        public int GetMaximumCollectibleCount(CollectibleType type)
        {
            int total = 0;

            IterateOverLevelMetaData((LevelMeta meta) =>
            {
                total += GetCollectibleCount(type, meta);
            }, true, true);

            return total;
        }

        /// <summary>
        /// Returns a fixed hub scene name until UpdateHub stores a non-empty one.
        /// </summary>
        public string GetLatestHubScene()
        {
            return string.IsNullOrEmpty(_latestHubScene) ? "Chapter01_Hub_Skyworld" : _latestHubScene;
        }

        public void UpdateHub(string scene)
        {
            if (!string.IsNullOrEmpty(scene))
                _latestHubScene = scene;
        }

        /// <summary>
        /// Visits only the current region's levels, skipping levels without a scene and, when
        /// asked, gates and stories. Metadata is loaded fresh through LoadLevelMetaData rather than
        /// taken from the constructor's cache.
        /// </summary>
        public void IterateOverLevelMetaData(Action<LevelMeta> iterFunc, bool excludeGates, bool excludeStorys)
        {
            if (iterFunc == null)
                return;

            RegionInfo currentRegion = GetCurrentLevelRegionInfo();
            if (currentRegion == null)
                return;

            for (int i = 0; i < currentRegion.LevelInfoCount; ++i)
            {
                LevelInfo info = currentRegion.GetLevelInfoAt(i);
                if ((excludeGates && info.IsGate) ||
                    (excludeStorys && info.IsStory) ||
                    string.IsNullOrEmpty(info.Scene))
                {
                    continue;
                }

                LevelMeta meta = LoadLevelMetaData(info.Scene);
                iterFunc(meta);
            }
        }

        public void IterateOverLevelInfo(Action<LevelInfo> iterFunc)
        {
            if (iterFunc == null)
                return;

            RegionInfo currentRegion = GetCurrentLevelRegionInfo();
            if (currentRegion == null)
                return;

            for (int i = 0; i < currentRegion.LevelInfoCount; ++i)
            {
                LevelInfo info = currentRegion.GetLevelInfoAt(i);

                iterFunc(info);
            }
        }

        /// <summary>
        /// A level in a known region loads from a region-prefixed path such as "Forest/Level2"; any
        /// other name is loaded bare.
        /// </summary>
        public LevelMeta LoadLevelMetaData(string levelName)
        {
            var region = GetRegionForLevelName(levelName);
            if (region != InvalidRegionString)
                return LevelMeta.Load(region + "/" + levelName);

            return LevelMeta.Load(levelName);
        }

        /// <summary>
        /// Reads only the cache filled in the constructor and never loads; a scene that is not
        /// cached gives null.
        /// </summary>
        public LevelMeta GetCachedMetaData(string levelName)
        {
            LevelMeta levelMeta = null;
            if (_levelMetaMap.TryGetValue(levelName, out levelMeta))
                return levelMeta;

            return null;
        }

        #endregion

        /// <summary>
        /// Walks regions in list order so that _mainLevels keeps region order and then level order.
        /// </summary>
        private void GetMainLevelsOfRegions(RegionList regionList)
        {
            for (int i = 0; i < regionList.Regions.Length; ++i)
            {
                RegionInfo region = null;
                _regions.TryGetValue(regionList.Regions[i], out region);
                if (region != null)
                {
                    for (int k = 0; k < region.LevelInfoCount; ++k)
                    {
                        LevelInfo info = region.GetLevelInfoAt(k);
                        if (info.IsMain)
                            _mainLevels.Add(info);
                    }
                }
            }
        }

        private int GetRegionTotalShamrockCount_Internal(RegionInfo region)
        {
            int totalShamrocks = 0;

            for (int i = 0; i < region.LevelInfoCount; ++i)
            {
                LevelInfo levelInfo = region.GetLevelInfoAt(i);
                if (levelInfo.IsMain)
                    totalShamrocks += levelInfo.NumberOfShamrocksInLevel;
            }
            return totalShamrocks;
        }

        private int GetMaximumShamrockCount_Internal()
        {
            int max = 0;
            for (int i = 0; i < _mainLevels.Count; ++i)
                max += _mainLevels[i].NumberOfShamrocksInLevel;
            return max;
        }

        private int GetCollectibleCount(CollectibleType type, LevelMeta meta)
        {
            if (meta != null)
            {
                // Mode counts come from the metadata's modes; every other type counts presents.
                if (type == CollectibleType.Mode)
                    return meta.Modes.Count;
                return meta.Presents.Count;
            }
            else
            {
                if (type == CollectibleType.Mode)
                    return 1;
                return 0;
            }
        }
        private RegionInfo GetCurrentLevelRegionInfo()
        {
            return GetRegionInfo(GetCurrentRegion_Internal());
        }

        private RegionInfo GetRegionInfo(string region)
        {
            RegionInfo regionInfo;
            if (_regions.TryGetValue(region, out regionInfo))
                return regionInfo;
            return null;
        }

        /// <summary>
        /// The region comes from the checkpoint's active level name, not from the loaded scenes.
        /// </summary>
        private string GetCurrentRegion_Internal()
        {
            return GetRegionForLevelName(CheckpointManager.ActiveLevelName);
        }

        /// <summary>
        /// Checks loaded scenes in order. A region map yields its name up to the suffix
        /// ("Forest_Book" gives "Forest"), and the world map yields its own name. Any other scene
        /// yields the active level's localized name if that level is known, otherwise the next
        /// scene is tried, and NoRegion is returned when nothing matches.
        /// </summary>
        private string GetCurrentLevelDisplayName_Internal()
        {
            for (int i = 0; i < SceneManager.sceneCount; ++i)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                int index = scene.name.IndexOf(RegionMapPostfix);
                if (index >= 0)
                {
                    return scene.name.Substring(0, index);
                }
                else if (scene.name == WorldMapSceneName)
                {
                    return WorldMapSceneName;
                }
                else
                {
                    LevelInfo info = GetLevelInfo_Internal(CheckpointManager.ActiveLevelName);
                    if (info != null)
                        return info.GetLocalizedName();
                }
            }

            return InvalidRegionString;
        }

        private string GetCurrentLevelId_Internal()
        {
            LevelInfo info = GetLevelInfo_Internal(CheckpointManager.ActiveLevelName);
            if (info != null)
                return info.Scene;
            return InvalidLevelString;
        }

        /// <summary>
        /// Returns null at the first region map or world map scene it meets; any other scene
        /// returns the active level's LevelInfo when known, so the result depends on scene order.
        /// </summary>
        private LevelInfo GetLevelInfoFromCurrentlyLoadedScenes()
        {
            for (int i = 0; i < SceneManager.sceneCount; ++i)
            {
                Scene scene = SceneManager.GetSceneAt(i);
                int index = scene.name.IndexOf(RegionMapPostfix);
                if (index >= 0)
                {
                    return null;
                }
                else if (scene.name == WorldMapSceneName)
                {
                    return null;
                }
                else
                {
                    LevelInfo info = GetLevelInfo_Internal(CheckpointManager.ActiveLevelName);
                    if (info != null)
                        return info;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first region, in dictionary enumeration order, whose levels include the
        /// name, or NoRegion.
        /// </summary>
        private string GetRegionForLevelName(string levelName)
        {
            foreach (var pair in _regions)
            {
                if (pair.Value.GetLevelInfo(levelName) != null)
                    return pair.Key;
            }
            return InvalidRegionString;
        }

        private LevelInfo GetLevelInfo_Internal(string levelName)
        {
            LevelInfo output;
            foreach (var pair in _regions)
            {
                output = pair.Value.GetLevelInfo(levelName);
                if (output != null)
                    return output;
            }
            return null;
        }

        /// <summary>
        /// Map, menu and trigger origins use a hub transition, game over and life lost use the
        /// life-lost load, and any other origin falls back to a hub transition.
        /// </summary>
        private GameHook.LoadType GetLoadTypeFromOrigin(LoadMapRequestOrigin origin)
        {
            switch (origin)
            {
                case LoadMapRequestOrigin.WorldMap:
                case LoadMapRequestOrigin.RegionMap:
                case LoadMapRequestOrigin.InGameMenu:
                case LoadMapRequestOrigin.InGameTrigger:
                    return GameHook.LoadType.HubTransition;
                case LoadMapRequestOrigin.GameOver:
                case LoadMapRequestOrigin.LifeLost:
                    return GameHook.LoadType.LifeLost;
                default:
                    return GameHook.LoadType.HubTransition;
            }
        }
    }
}
