/*
 * Listens for SpawnCoinEvent from Start, accepts each, and instantiates the prefab matching its
 * reward type Count times at the event's position. Rewards take this receiver's rotation rather
 * than anything carried by the event.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Events
{
    public class SpawnCoinReceiver : Element
    {
        public enum RewardType
        {
            None,
            Small,
            Large,
            SmallGem,
            LargeGem
        }

        /// <summary>
        /// One prefab per reward type; a field left empty makes that type spawn nothing, without
        /// error.
        /// </summary>
        [SerializeField] private GameObject _smallReward;
        [SerializeField] private GameObject _largeReward;
        [SerializeField] private GameObject _smallGemReward;
        [SerializeField] private GameObject _largeGemReward;

        private void Start()
        {
            Events.RegisterEventHandler<SpawnCoinEvent>(OnSpawnCoin);
        }

        private void OnSpawnCoin(SpawnCoinEvent e)
        {
            e.Accept();
            SpawnCoins(e);
        }

        private void SpawnReward(RewardType rewardType, Vector3 position, Quaternion rotation)
        {
            switch (rewardType)
            {
                case RewardType.Small:
                    if (_smallReward != null)
                    {
                        Instantiate(_smallReward, position, rotation);
                    }
                    break;
                case RewardType.Large:
                    if (_largeReward != null)
                    {
                        Instantiate(_largeReward, position, rotation);
                    }
                    break;
                case RewardType.SmallGem:
                    if (_smallGemReward != null)
                    {
                        Instantiate(_smallGemReward, position, rotation);
                    }
                    break;
                case RewardType.LargeGem:
                    if (_largeGemReward != null)
                    {
                        Instantiate(_largeGemReward, position, rotation);
                    }
                    break;
                // None is handled explicitly; any value outside the listed cases also falls
                // through the switch and spawns nothing.
                case RewardType.None:
                    // No reward to spawn
                    break;
            }
        }

        private void SpawnCoins(SpawnCoinEvent e)
        {
            // Every copy is placed at the same point: Count 3 with Small creates three small
            // reward prefabs stacked there. A Count of zero or less spawns nothing.
            for (int i = 0; i < e.Count; i++)
            {
                SpawnReward(e.Reward, e.SourcePosition, transform.rotation);
            }
        }
    }
}
