/*
 * Makes a single gallery target react to damage arriving on any of its colliders. A hit that
 * passes the cooldown on a target not yet destroyed is reported globally for scoring and plays its
 * effects. It then sends a LocalHitEvent, and listeners on that event can decide whether the
 * target is destroyed. Spawn and destruction are announced globally so the manager can count live
 * targets.
 */
using UnityEngine;
using Melbetix.SuperLucky.Gameplay.Physics;
using Melbetix.SuperLucky.Interactions;
using Melbetix.Unity.Events;
using Melbetix.Events;

namespace Melbetix.SuperLucky.Gameplay.Minigames.ShootingGallery
{
    public class ShootingGalleryTarget : MonoBehaviour
    {
        public class LocalHitEvent : CoreEvent
        {
            public ShootingGalleryTarget Target { get; private set; }
            public DamageInteractionEvent DamageEvent { get; private set; }
            /// <summary>
            /// Defaults to true. It is read right after the local send, so a handler that sets it
            /// false keeps the target alive.
            /// </summary>
            public bool DestroyTarget { get; set; }
            public LocalHitEvent(ShootingGalleryTarget target, DamageInteractionEvent damageEvent)
            {
                Target = target;
                DestroyTarget = true;
                DamageEvent = damageEvent;
            }
        }

        public int PointReward => _pointReward;
        public int BallReward => _ballReward;
        public int PointPenalty => _pointPenalty;
        public int BallPenalty => _ballPenalty;

        public bool IsPenalty
        {
            get { return _isPenalty; }
            set { _isPenalty = value; }
        }

        [UnityEngine.SerializeField] private ParticleSystem _spark;
        [UnityEngine.SerializeField] private ParticleSystem _flash;
        [Header("Rewards / Penalties")]
        [UnityEngine.SerializeField] private bool _isPenalty;
        [UnityEngine.SerializeField] private int _pointReward = 5;
        [UnityEngine.SerializeField] private int _ballReward = 1;
        [UnityEngine.SerializeField] private int _pointPenalty = -10;
        [UnityEngine.SerializeField] private int _ballPenalty = -2;
        /// <summary>
        /// Minimum seconds between accepted hits. It is not serialized, so the inspector cannot
        /// change it.
        /// </summary>
        private float _cooldown = 0.4f;
        /// <summary>
        /// Starts at zero, so hits during the first 0.4 seconds of game time are ignored.
        /// </summary>
        private float _lastHitTime;
        private bool _isDestroyed;

        private void Start()
        {
            // Every collider in the hierarchy forwards damage to OnHit, so the target can be hit
            // through any of its parts.
            var hitColliders = HelperFunctions.FindComponentsInChildren<UnityEngine.Collider>(this);
            for (var i = 0; i < hitColliders.Count; i++)
            {
                hitColliders[i].RegisterEventHandler<DamageInteractionEvent>(OnHit, true);
            }

            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.SendExplicitEvent(new ShootingGalleryManager.TargetSpawnedEvent(this));
            }
        }

        private void OnDestroy()
        {
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.SendExplicitEvent(new ShootingGalleryManager.TargetDestroyedEvent(this));
            }

            var hitColliders = HelperFunctions.FindComponentsInChildren<UnityEngine.Collider>(this);
            for (var i = 0; i < hitColliders.Count; i++)
            {
                var localEvents = hitColliders[i].FindLocalEvents(false);
                localEvents.Events.RemoveEventHandler<DamageInteractionEvent>(OnHit);
            }
        }

        private void DestroyTarget()
        {
            // Guards against a second destroy while the one-second delay runs. The same flag makes
            // OnHit ignore further hits during that time.
            if (_isDestroyed)
            {
                return;
            }

            _isDestroyed = true;
            // Only the renderer on this object is hidden. Renderers on child objects stay visible
            // until the delayed Destroy removes the object.
            var meshRenderer = gameObject.GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                meshRenderer.enabled = false;
            }

            Destroy(gameObject, 1f);
        }

        private void OnHit(DamageInteractionEvent e)
        {
            if (IsPenalty && e.SourceComponent.GetComponent<BallPhysics>() == null)
            {
                // Only balls may hit penalty targets.
                return;
            }

            // Example: a hit accepted at 10.0 s blocks others until Time.time passes 10.4 s, so
            // several colliders reporting one impact count only once.
            if (Time.time > _lastHitTime + _cooldown && !_isDestroyed)
            {
                _lastHitTime = Time.time;

                if (GlobalEvents.HasInstance)
                {
                    // The global hit goes out before the local event, so points are scored even if
                    // a local handler later keeps the target.
                    GlobalEvents.Node.SendExplicitEvent(new ShootingGalleryManager.HitTargetEvent(this));
                }

                _flash.Play();
                if (!IsPenalty)
                {
                    _spark.Play();
                }

                var localHitEvent = new LocalHitEvent(this, e);
                this.SendExplicitEvent(localHitEvent);
                if (localHitEvent.DestroyTarget)
                {
                    DestroyTarget();
                }
            }
        }
    }
}
