/*
 * A laser beam that can turn its spawner toward the active player each frame, with a turn rate
 * that keeps speeding up. At a throttled rate it casts a ray forward along the beam. On a hit it
 * reports the collision, optionally plays an impact effect, and cuts the beam short at the hit
 * point. Being parented to the spawner makes the beam follow the spawner's rotation.
 */
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Entities;
using UnityEngine;

namespace Melbetix.Unity.ProjectileSystem
{
    using Physics = UnityEngine.Physics;
    public class ProjectileLaser : Projectile
    {
        public float RaycastDistance = 100;
        [TooltipAttribute("Cast a ray to update beam collision every X seconds (0 to disable limiter)")]
        public float RaycastFrequency;

        public string ImpactFx;

        private float _lastRaycast;
        private LineRenderer _renderer;

        [TooltipAttribute("Surge increases acceleration by a set amount each frame. -1 to disable")]
        public float FollowPlayerLerpSurge = -1;

        private float _accelRate;
        private float _lerpSpeed;

        public override void InitializeWithSpawner(ProjectileSpawner projectileSpawner)
        {
            //  set transform parent to projectile spawner
            transform.parent = projectileSpawner.transform;
            
            _attachedToSpawner = projectileSpawner;
        }

        protected override void SpecializedUpdate()
        {
            IPlayer player = TypeRegistry.Resolve<IEntityManager>().GetActivePlayer();

            if (FollowPlayerLerpSurge > 0.0f && player != null && _attachedToSpawner != null)
            {
                // Surge feeds acceleration, which feeds lerp speed, so the turn rate grows each
                // frame. With surge 2 and a frame time of 0.5, acceleration becomes 1 and speed
                // 0.5, then 2 and 1.5. Quaternion.Lerp clamps its factor to one, so from then on
                // the spawner snaps straight to face the player.
                _accelRate += FollowPlayerLerpSurge * Time.deltaTime;
                _lerpSpeed += _accelRate * Time.deltaTime;

                Vector3 playerPosition = player.GetTransform().position;
                _attachedToSpawner.transform.rotation = Quaternion.Lerp(_attachedToSpawner.transform.rotation, Quaternion.LookRotation(playerPosition - _attachedToSpawner.transform.position), _lerpSpeed);
            }

            // Unscaled time keeps the throttle independent of the time scale. With a frequency of
            // 0 the test always passes, so the ray is cast every frame.
            if ((Time.unscaledTime - _lastRaycast) >= RaycastFrequency)
            {
                _lastRaycast = Time.unscaledTime;
                // On a miss the beam is drawn at the full range.
                float distance = RaycastDistance;
                RaycastHit hit;
                if (Physics.Raycast(transform.position, transform.forward, out hit, RaycastDistance))
                {
                    distance = hit.distance;
                    OnCollisionWith(hit.collider.gameObject, hit.point, hit.normal);
                    if (!string.IsNullOrEmpty(ImpactFx))
                    {
                        EffectUtil.PlayEffectAt(this, ImpactFx, hit.point);
                    }
                }

                if (_renderer != null)
                {
                    _renderer.SetPosition(1, new Vector3(0, 0, distance));
                }
            }
        }

        void Start()
        {
            // Until this runs the renderer is null, and the check in the update skips drawing the
            // beam.
            _renderer = GetComponent<LineRenderer>();
        }
    }
}
