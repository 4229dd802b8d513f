/*
 * Loads a region's map when a named shared trigger fires. Start registers OnTrigger as the
 * listener. OnTrigger resolves the world map manager at that moment and requests the region,
 * tagged as coming from an in-game trigger.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Config;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.WorldMap
{
    public class LoadRegionMapOnSharedTrigger : MonoBehaviour
    {
        [SerializeField]
        private string _region;

        [SerializeField, SharedTrigger]
        private string _triggerToListenFor;

        private void Start()
        {
            SharedTrigger.Listen(this, OnTrigger, _triggerToListenFor);
        }

        private void OnTrigger()
        {
            var worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
            worldMapManager.LoadRegionMapLevel(_region, LoadMapRequestOrigin.InGameTrigger);
        }
    }
}
