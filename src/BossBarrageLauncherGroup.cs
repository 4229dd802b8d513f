/*
 * Applies settings to every BossBarrageLauncher produced by one LaserEmitterSpawner, so a boss
 * sequence can change them all in one call. Each method walks the spawner's emitters by index and
 * skips any that are not BossBarrageLauncher. Start shares this group's target provider with the
 * launchers, and the other methods forward the projectile type, the speed override and a fizzle
 * request. Nothing happens when the spawner is unset.
 */
using Melbetix.SuperLucky.Gameplay.Obstacles.Lasers;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.BossBattle
{
    public class BossBarrageLauncherGroup : MonoBehaviour
    {
        [SerializeField]
        private LaserEmitterSpawner _spawner;
        [SerializeField]
        private TargetProvider _targetProvider;

        public void SetProjectileType(int projectileIndex)
        {
            if (_spawner == null)
            {
                return;
            }

            for (int emitterIndex = 0; emitterIndex < _spawner.EmitterCount; emitterIndex++)
            {
                // The spawner may hold other emitter types; the cast yields null for those, and
                // they are skipped.
                BossBarrageLauncher launcher = _spawner.GetEmitter(emitterIndex) as BossBarrageLauncher;

                if (launcher != null)
                {
                    launcher.SetProjectileIndex(projectileIndex);
                }
            }
        }

        public void FizzleProjectiles()
        {
            if (_spawner == null)
            {
                return;
            }

            for (int emitterIndex = 0; emitterIndex < _spawner.EmitterCount; emitterIndex++)
            {
                BossBarrageLauncher launcher = _spawner.GetEmitter(emitterIndex) as BossBarrageLauncher;

                if (launcher != null)
                {
                    launcher.FizzleProjectiles();
                }
            }
        }

        public void SetSpeedOverride(float speed)
        {
            if (_spawner == null)
            {
                return;
            }

            for (int emitterIndex = 0; emitterIndex < _spawner.EmitterCount; emitterIndex++)
            {
                BossBarrageLauncher launcher = _spawner.GetEmitter(emitterIndex) as BossBarrageLauncher;

                if (launcher != null)
                {
                    launcher.SetSpeedOverride(speed);
                }
            }
        }

        private void Start()
        {
            // With no provider, the launchers keep whatever provider they already had.
            if (_spawner == null || _targetProvider == null)
            {
                return;
            }

            // Only emitters present when Start runs receive the provider.
            for (int emitterIndex = 0; emitterIndex < _spawner.EmitterCount; emitterIndex++)
            {
                BossBarrageLauncher launcher = _spawner.GetEmitter(emitterIndex) as BossBarrageLauncher;

                if (launcher != null)
                {
                    launcher.SetTargetProvider(_targetProvider);
                }
            }
        }
    }
}
