using System;
using UnityEngine;
using Melbetix.Unity.ProjectileSystem;

namespace Melbetix.SuperLucky.LevelGeneration
{
    // This appends data to the component or defines for how the projectiles should behave by turret sockets.
    // You need the DataRandomizer in the SocketSelector slot to markup what the socket should spawn like this.
    // Example: Random projectile and appropiate data for that particular projectile.
    public class TurretProjectileRandomizer : WonkifierExtension
    {
        [SerializeField]
        ProjectileSpawner _spawner;

        // Offset for waveform projectiles (when placed on the wall)
        [SerializeField]
        float _yOffsetForWaveformSpawner = 1.5f;

        public override void OnWonkPhase(Wonkifier.WonkPhase phase)
        {
            if(_spawner != null && phase == Wonkifier.WonkPhase.PostPlacement)
            {
                var meta = GetComponent<SpawnedObjectMeta>();

                if(meta != null)
                {
                    TurretProjectileData projectileData;

                    StaticData.Get<GenerationSelection>().TryGetSlotData<TurretProjectileData>(meta.Slot, out projectileData);

                    if(projectileData == null)
                    {
                        Melbetix.Unity.Debug.DebugMelbetix.LogErrorFormat(this, "No projectile data for slot {0}. Object: {1}!", meta.Slot, name);

                        return;
                    }

                    _spawner.MoverType = projectileData.MoverType;
                    _spawner.NumShots = projectileData.NumShots;

                    var floatyPlacer = GetComponent<FloatyObjectPlacer>();

                    // Special rule for lake level; For other projectiles than water, surface walking and bouncing, we'll revert to forward.
                    if(floatyPlacer != null && floatyPlacer.WasUsed)
                    {
                        if(_spawner.MoverType == ProjectileMover.ProjectileMoverType.Bounce || _spawner.MoverType == ProjectileMover.ProjectileMoverType.FollowSurface)
                        {
                            _spawner.MoverType = ProjectileMover.ProjectileMoverType.Forward;
                        }
                    }

                    if(_spawner.MoverType == ProjectileMover.ProjectileMoverType.Bounce || _spawner.MoverType == ProjectileMover.ProjectileMoverType.FollowSurface)
                    {
                        _spawner.UseGravity = true;
                        _spawner.DestroyOnContactWorld = false;
                    }
                    else if(_spawner.MoverType == ProjectileMover.ProjectileMoverType.Waveform)
                    {
                        transform.position += Vector3.up * _yOffsetForWaveformSpawner;
                    }
                }
                else
                {
                    Melbetix.Unity.Debug.DebugMelbetix.LogErrorFormat(this, "No spawned object meta on {0}!", name);
                }
            }
        }
    }
}
