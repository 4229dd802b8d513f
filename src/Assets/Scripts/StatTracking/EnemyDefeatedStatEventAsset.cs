/*
 * An asset made from the editor menu that holds a template enemy-defeated event.
 * GetCopyOfStatEvent builds a fresh event from the template's enemy name and count, stamped with
 * the current level and region ids from the resolved world map manager.
 */
using UnityEngine;
namespace Melbetix.SuperLucky.StatTracking
{
    [CreateAssetMenu(fileName = "EnemyDefeated", menuName = "StatTracking/EnemyDefeatedStatEvent", order = 3)]
    public class EnemyDefeatedStatEventAsset : StatEventScriptableObject
    {
        public EnemyDefeatedStatEvent StatEvent;

        public override IStatEvent GetCopyOfStatEvent()
        {
            var currentWorldMapManager = Melbetix.Unity.Config.TypeRegistry.Resolve<WorldMap.IWorldMapManager>();
            return new EnemyDefeatedStatEvent(StatEvent.EnemyName, currentWorldMapManager.GetCurrentLevelId(), currentWorldMapManager.GetCurrentRegionId(), StatEvent.Count);
        }
    }
}
