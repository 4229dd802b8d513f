/*
 * Asset whose serialized StatEvent acts as a template. Each call copies its Score into a new event
 * tagged with the current level and region ids from the world map manager.
 */
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Config;
using UnityEngine;

namespace Melbetix.SuperLucky.StatTracking
{
    [CreateAssetMenu(fileName = "ScoreStatEvent", menuName = "StatTracking/ScoreStatEvent", order = 3)]
    public class ScoreStatEventAsset : StatEventScriptableObject
    {
        public ScoreStatEvent StatEvent;
        
        public override IStatEvent GetCopyOfStatEvent()
        {
            IWorldMapManager worldMap = TypeRegistry.Resolve<IWorldMapManager>();
            return new ScoreStatEvent(StatEvent.Score,worldMap.GetCurrentLevelId(), worldMap.GetCurrentRegionId());
        }
    }
}
