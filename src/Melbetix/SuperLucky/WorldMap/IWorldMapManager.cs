using System.Collections.Generic;

namespace Melbetix.SuperLucky.WorldMap
{
    // Where a request to load a map or level came from.
    public enum LoadMapRequestOrigin
    {
        WorldMap,
        RegionMap,
        InGameMenu,
        InGameTrigger,
        GameOver,
        LifeLost
    }

    // The world map: regions, levels and their metadata, and loading them (WorldMapManager implements it).
    public interface IWorldMapManager
    {
        void LoadRegionMapLevel(string region, LoadMapRequestOrigin origin);
        void LoadWorldMapLevel(LoadMapRequestOrigin origin);
        void LoadLevel(string levelName, LoadMapRequestOrigin origin);
        Dictionary<string, RegionInfo> GetAllRegionInfos();
        string GetCurrentLevelDisplayName();
        string GetCurrentLevelId();
        string GetCurrentRegionId();
        LevelInfo GetCurrentLevelInfo();
        LevelInfo GetCurrentRegionHubLevelInfo();
        LevelInfo GetLevelInfo(string levelName);
        LevelInfo GetLevelInfoAt(int idx);
        int GetLevelCount();
        int GetRegionTotalShamrockCount(string regionID);
        string GetLatestHubScene();
        void UpdateHub(string scene);
        LevelMeta LoadLevelMetaData(string levelName);
        LevelMeta GetCachedMetaData(string levelName);
    }
}
