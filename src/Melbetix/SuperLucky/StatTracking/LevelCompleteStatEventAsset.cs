/*
 * Editor-created asset that builds a new level-complete event on each call. The event is stamped
 * with the current game time and with the level and region ids reported by the resolved world map
 * manager.
 */
using Melbetix.Unity.Config;
using Melbetix.SuperLucky.WorldMap;
using UnityEngine;

namespace Melbetix.SuperLucky.StatTracking
{
    [CreateAssetMenu(fileName = "LevelCompleteStatEvent", menuName = "StatTracking/LevelCompleteStatEvent", order = 4)]
    public class LevelCompleteStatEventAsset : StatEventScriptableObject
    {
        public override IStatEvent GetCopyOfStatEvent()
        {
            IWorldMapManager worldMap = TypeRegistry.Resolve<IWorldMapManager>();
            return new LevelCompleteStatEvent(GameHook.Instance.CurrentTime, worldMap.GetCurrentLevelId(), worldMap.GetCurrentRegionId());
        }
    }
}
