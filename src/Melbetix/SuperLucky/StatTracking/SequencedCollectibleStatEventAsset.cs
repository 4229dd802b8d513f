/*
 * Asset holding a serialized template sequenced event. Each call copies the template's type,
 * sequence index and count into a new event tagged with the current level and region ids, so the
 * template itself is never handed out or altered by merges.
 */
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Config;
using UnityEngine;

namespace Melbetix.SuperLucky.StatTracking
{

    [CreateAssetMenu(fileName = "SequencedCollectibleStatEvent", menuName = "StatTracking/SequencedCollectibleStatEvent", order = 5)]
    public class SequencedCollectibleStatEventAsset : StatEventScriptableObject
    {
        public SequencedCollectibleStatEvent SequencedStatEvent;
        
        public override IStatEvent GetCopyOfStatEvent()
        {
            IWorldMapManager worldMap = TypeRegistry.Resolve<IWorldMapManager>();
            return new SequencedCollectibleStatEvent(SequencedStatEvent.Type, SequencedStatEvent.SequenceIdx, SequencedStatEvent.Count, worldMap.GetCurrentLevelId(), worldMap.GetCurrentRegionId());
        }
    }
}
