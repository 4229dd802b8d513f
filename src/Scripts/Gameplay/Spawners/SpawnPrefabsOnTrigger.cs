/*
 * One-shot spawner that throws copies of a prefab outward from an origin and then plays
 * disappearance effects. It can fire from Start, from a ball hit that does not allow collectable
 * pickups, from a burrow event, or from a stomp swipe when DoThisOnStompInstead is set. When it
 * fires, it can turn the spawned objects to face the origin. It may also destroy its own
 * GameObject and play a voice effect on the player.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Melbetix.Unity;
using Melbetix.SuperLucky.Gameplay.Player;

namespace Melbetix.SuperLucky.Gameplay.Spawners {
    public class SpawnPrefabsOnTrigger : Element {
        public Transform EffectAnchor;
        public Transform SpawnAnchor;
        public string ToSpawn;
        public GameObject ToSpawnPrefab;
        public int PrefabSpawnCount = 1;
        public float SpawnRadius = 2f;
        public float PrefabLaunchRadius = 6f;
        public float PrefabMinimumLaunchSpeed = 16f;
        public bool DisappearAfterSpawn = true;
        public bool DoThisOnStompInstead;
        public bool DoThisOnStartInstead;
        public string DisappearEffect = "GenericExplosion";
        public GameObject DisapperEffectPrefab;
        public bool MakeLaunchedThingsFaceOrigin;
        public string PlayerVoxEffect;
        /// <summary>
        /// Guards DoSpawn so that, however many events arrive, the spawn only happens once.
        /// </summary>
        bool _didSpawn;

        IEnumerator DoSpawn() {
            if (_didSpawn) {
                yield break;
            }
            // The flag is set before any work, so later triggers return immediately.
            _didSpawn = true;

            // figure out spawn origin
            Vector3 spawnOrigin;
            // SpawnAnchor overrides this object's own position as the place objects are thrown
            // from.
            if (SpawnAnchor != null) {
                spawnOrigin = SpawnAnchor.position;
            } else {
                spawnOrigin = transform.position;
            }

            // actually spawn those objects
            List<GameObject> spawned = EffectUtil.ExplodePrefabFromArea(GameDB.GetPrefab(ToSpawn, this.ToSpawnPrefab), this.PrefabSpawnCount, spawnOrigin, this.SpawnRadius, this.PrefabLaunchRadius, true, this.PrefabMinimumLaunchSpeed, 2f);
            // The returned list may be null or hold destroyed entries, so both cases are skipped.
            if (spawned != null && MakeLaunchedThingsFaceOrigin) {
                for (int i = 0; i < spawned.Count; i++) {
                    GameObject obj = spawned[i];
                    if (obj == null) { continue; }

                    Vector3 dif = spawnOrigin - obj.transform.position;
                    // Zeroing y keeps the facing to a turn around the vertical axis only.
                    dif.y = 0;
                    obj.transform.rotation = Quaternion.LookRotation(dif);
                }
            }

            // spawn anchor disappearance
            Vector3 disappearPosition = EffectAnchor != null ? EffectAnchor.position : spawnOrigin;

            // handle normal always effect that always plays
            EffectUtil.PlayEffectAt(this, DisappearEffect, disappearPosition);

            // instance the disappearance effect
            if (DisapperEffectPrefab != null) {
                Instantiate(DisapperEffectPrefab, disappearPosition, DisapperEffectPrefab.transform.rotation);
            }

            // Destroy takes effect at the end of the frame, and this coroutine never yields, so
            // the voice effect below still runs.
            if (DisappearAfterSpawn) {
                Destroy(gameObject);
            }
            if (!string.IsNullOrEmpty(PlayerVoxEffect)) {
                PlayerController playerController = PlayerController.Instance;
                if (playerController != null) {
                    EffectUtil.PlayEffect(playerController, PlayerVoxEffect);
                }
            }
        }

        void OnBallHitEvent(BallHitEvent e) {
            // A ball hit only counts when it does not allow collectable pickups; a null event is
            // ignored.
            if (e != null && !e.AllowCollectablePickups) {
                StartCoroutine(this.DoSpawn());
            }
        }

        void OnBurrowEvent(Interactions.BurrowStateEvent e) {
            // The burrow event is accepted every time, even after the spawn has already happened.
            e.Accept();

            StartCoroutine(this.DoSpawn());
        }

        void OnSwipeEvent(Melbetix.SuperLucky.Interactions.SwipeInteractionEvent e) {
            // Swipes only count as stomps when the flag is set. The ball-hit and burrow handlers
            // stay registered regardless of this flag.
            if (DoThisOnStompInstead && e.IsStomp) {
                StartCoroutine(DoSpawn());
                return;
            }
        }

        // Use this for initialization
        void Start() {
            // In start mode, no event handlers are registered at all.
            if (DoThisOnStartInstead) {
                StartCoroutine(DoSpawn());
                return;
            }
            this.Events.RegisterEventHandler<BallHitEvent>(OnBallHitEvent);
            this.Events.RegisterEventHandler<Interactions.BurrowStateEvent>(OnBurrowEvent);
            this.Events.RegisterEventHandler<Melbetix.SuperLucky.Interactions.SwipeInteractionEvent>(OnSwipeEvent);
        }
    }
}
