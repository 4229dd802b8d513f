/*
 * Spawns a prefab where the projectile hits the environment, offset vertically by
 * SpawnHeightOffset. This happens only for environment tags in the configured list, and at most
 * once per Cooldown seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Melbetix.Unity.ProjectileSystem;

namespace Melbetix.SuperLucky.Gameplay.ProjectileSystem {
    [RequireComponent(typeof(Projectile))]
    public class ProjectileImpactSpawner : Element {
        [SerializeField] private GameObject SpawnPrefab;
        [SerializeField] private List<String> _validEnvironmentTags = new List<String>();
        public float Cooldown = 1f;
        public float SpawnHeightOffset = -1f;

        /// <summary>
        /// Game time of the last spawn; it starts at zero, so no spawn happens until Time.time
        /// first reaches Cooldown.
        /// </summary>
        private float _lastSpawn;

        void Start() {
            this.Events.RegisterEventHandler<Melbetix.Unity.ProjectileSystem.Projectile.CollisionWithEnvironmentEvent>(this.OnSpawn);
        }

        void OnSpawn(Projectile.CollisionWithEnvironmentEvent e) {
            // An empty tag list means nothing is ever spawned.
            if (_validEnvironmentTags.Contains(e.EnvironmentTypeTag)) {
                SpawnObject(e.HitPoint);
            }
        }

        GameObject SpawnObject(Vector3 targetPosition) {
            if (SpawnPrefab == null) {
                return null;
            }

            // do we still have a spawn timer?
            if (Time.time - _lastSpawn < Cooldown) {
                return null;
            }

            // With the default offset of -1, the object appears one unit below the hit point.
            var newObj = Instantiate(SpawnPrefab, targetPosition + new Vector3(0f, SpawnHeightOffset, 0f), Quaternion.identity);

            _lastSpawn = Time.time;

            return newObj;
        }
    }
}
