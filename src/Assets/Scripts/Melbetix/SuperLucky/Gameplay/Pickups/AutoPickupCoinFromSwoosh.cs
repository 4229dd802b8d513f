/*
 * Collects a coin as soon as it is spawned: Start reports the reward to TrinketRewardManager,
 * plays its effect if the report succeeds, then destroys the object. Static counters shared by
 * every instance limit sound to three coins within a 0.1-second window opened by the first
 * sounding coin.
 */
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Gameplay.Trinkets;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Pickups
{
    public class AutoPickupCoinFromSwoosh : MonoBehaviour
    {
        const int MaxConcurrentSounds = 3;
        const float ConcurrentSoundThreshold = 0.1f;

        static int _concurrentSounds;
        static float _concurrentSoundResetTimer;

        [SerializeField]
        TrinketRewardData _rewardData;

        [SerializeField]
        EffectData _effectData;

        void Start()
        {
            // Refresh concurrent sound count
            if (_concurrentSoundResetTimer >= 0.0f)
            {
                if (Time.time >= _concurrentSoundResetTimer)
                {
                    // The window has elapsed; float.MinValue marks that no window is open, so the
                    // next sounding coin starts one.
                    _concurrentSoundResetTimer = float.MinValue;
                    _concurrentSounds = 0;
                }
            }
            else
            {
                _concurrentSounds = 0;
            }
            
            // Play effect
            if (TrinketRewardManager.NotifyTrinketCollected(_rewardData, gameObject.name))
            {
                if (_effectData != null)
                {
                    bool hasSound = false;

                    // For example, if five coins spawn within the same 0.1 s, the first three play
                    // sound and the other two show their effects silently.
                    if (_concurrentSounds < MaxConcurrentSounds)
                    {
                        if (_concurrentSoundResetTimer < 0)
                        {
                            _concurrentSoundResetTimer = Time.time + ConcurrentSoundThreshold;
                        }
                        ++_concurrentSounds;
                        
                        hasSound = true;
                    }
                    
                    _effectData.DoEffects(transform.position, Quaternion.identity, hasSound);
                }
            }

            Destroy(gameObject);
        }
    }
}
