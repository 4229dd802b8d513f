/*
 * Flies a projectile each frame by its own velocity, with optional gravity, and handles what it
 * hits. On each contact the kind of entity hit decides whether to deal damage and whether to
 * destroy the projectile; hitting world geometry can instead stick it there. A projectile from a
 * spawner goes back to that spawner's pool, and ResetState clears its state for reuse; one without
 * a spawner is destroyed outright. Swipe and collision interaction events feed into the same
 * handling. Events report hits it survives, destroying hits on the environment, and sticking.
 */
using System;
using Melbetix.Events;
using Melbetix.SuperLucky.Audio;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Interactions;
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Effects;
using Melbetix.Unity.Entities;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.Unity.ProjectileSystem
{
    using Physics = UnityEngine.Physics;
    using Collision = UnityEngine.Collision;
    public class Projectile : Element
    {
        [HeaderAttribute("Damage")]
        public int DamageAmount = 1;
        public bool DamagePlayer;
        public bool DamageEnemy;
        public bool DamageObject;
        public string DamageEffect;
        public DamageType DamageType;

        [HeaderAttribute("Destroy")]
        public bool ImmuneToSwipe = true;
        /// <summary>
        /// Update only checks Lifetime when it is above zero, so zero also means the projectile
        /// never expires by age.
        /// </summary>
        [TooltipAttribute("-1 for infinite lifetime")]
        public float Lifetime = 10.0f;
        public bool DestroyOnContactPlayer;
        public bool DestroyOnContactEnemy;
        public bool DestroyOnContactWorld;
        public string DestroyEffect;
        /// <summary>
        /// If this is zero or less, no timed destroy is scheduled, and a stuck projectile stays
        /// until level load or an outside DoDestroy call.
        /// </summary>
        public float StuckInWorldLifetime = 1.0f;
        public bool StickInWorldOnContact;

        [HeaderAttribute("General")]
        public bool UseGravity;
        /// <summary>
        /// Advances only while the projectile is not stuck; ResetState sets it back to zero.
        /// </summary>
        public float TimeAlive { get; private set; }
        [SerializeField]
        private bool _swipeReturnsToParent = false;

        protected ProjectileSpawner _attachedToSpawner;

        [HideInInspector]
        public Vector3 Velocity;

        /// <summary>
        /// Set after the projectile is pooled or destroyed so later collisions are ignored;
        /// ResetState clears it.
        /// </summary>
        private bool _isDestroyed;
        private RigidbodyConstraints _storedConstraints;
        public float DefaultLaunchTimeToTarget = 1.0f;

        private bool _isStuckInWorld;
        private Quaternion _stuckInWorldRotation;
        private Collider _collider;

        public virtual void InitializeWithSpawner(ProjectileSpawner projectileSpawner)
        {
            _attachedToSpawner = projectileSpawner;

            //  store constraints while projectile is ignoring players collisions
            // this makes sure that the player is not thrown around when Projectile is spawned
            Rigidbody rb = transform.GetComponent<Rigidbody>();
            if (rb != null)
            {
                _storedConstraints = rb.constraints;
                rb.constraints |= RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionZ;
            }

            // The callback reads _storedConstraints when it runs, once the spawner's
            // ignore-collision duration has passed.
            HelperFunctions.DelayAction(this, () =>
            {
                //  reset rigidbody constraints
                if (rb != null)
                {
                    rb.constraints = _storedConstraints;
                }
            }, projectileSpawner.IgnoreCollisionProjectileDuration);
        }

        public void DoDestroy(bool playFx = true)
        {
            DoDestroy(Vector3.zero, playFx);
        }

        /// <summary>
        /// A zero fxLocation means the projectile's own position, so a real hit at exactly the
        /// world origin also uses the current position.
        /// </summary>
        private void DoDestroy(Vector3 fxLocation, bool playFx = true)
        {
            if (fxLocation == Vector3.zero)
            {
                fxLocation = transform.position;
            }

            // play effect
            if (_collider != null && _collider.IsVisible())
            {
                if (playFx && !String.IsNullOrEmpty(DestroyEffect))
                {
                    EffectUtil.PlayEffectAt(this, DestroyEffect, fxLocation);
                }
            }

            //  return self to pool through spawner
            if (_attachedToSpawner != null)
            {
                // The mover's visual effects are returned before the projectile itself goes back
                // to the spawner.
                ProjectileMover mover = GetComponent<ProjectileMover>();
                
                if (mover != null)
                {
                    mover.ReturnVfxToPool();
                }

                _attachedToSpawner.ReturnProjectile(this);
            }
            else
            {
                Destroy(gameObject);
            }

            // Set in both branches, including when the object is only pooled.
            _isDestroyed = true;
        }

        public void Stop()
        {
            ProjectileMover mover = GetComponent<ProjectileMover>();
            if (mover != null)
            {
                mover.Stop();
            }
        }

        /// <summary>
        /// Prepares a pooled projectile for another flight; the parts and collider are switched
        /// back on only if it was stuck.
        /// </summary>
        public void ResetState()
        {
            TimeAlive = 0;
            _isDestroyed = false;
            Velocity = Vector3.zero;
            if (_isStuckInWorld)
            {
                _isStuckInWorld = false;
                SetStuckPartsEnabled(true);
                Collider col = GetComponent<Collider>();
                if (col != null)
                    col.enabled = true;
            }
        }

        // What a projectile stuck in the world switches off (its collider aside), and a reused one switches on again.
        void SetStuckPartsEnabled(bool enabled)
        {
            ProjectileMover mover = GetComponent<ProjectileMover>();
            if (mover != null)
                mover.enabled = enabled;
            AutoRotate spin = GetComponentInChildren<AutoRotate>();
            if (spin != null)
                spin.enabled = enabled;
            OrientToVelocity orientToVelocity = GetComponentInChildren<OrientToVelocity>();
            if (orientToVelocity != null)
                orientToVelocity.enabled = enabled;
            LocalToWorldRotation localToWorldRotation = GetComponentInChildren<LocalToWorldRotation>();
            if (localToWorldRotation != null)
                localToWorldRotation.enabled = enabled;
        }

        /// <summary>
        /// Hook for subclasses, called each frame before gravity and movement, only while not stuck
        /// and not expiring that frame.
        /// </summary>
        protected virtual void SpecializedUpdate() { }

        /// <summary>
        /// Example: hitting an Npc with DamageEnemy true and DestroyOnContactEnemy false deals
        /// damage and then sends CollisionStayAliveEvent. A world hit with DestroyOnContactWorld
        /// false and StickInWorldOnContact true sticks first, deals damage if DamageObject is set,
        /// and then also sends the stay-alive event.
        /// </summary>
        protected void OnCollisionWith(GameObject go, Vector3 point, Vector3 hitNormal)
        {
            if (_isDestroyed || _isStuckInWorld) { return; }

            // Projectiles ignore everything on the Projectile layer, including each other.
            if (go.layer == LayerMask.NameToLayer("Projectile"))
            {
                return;
            }

            IEntityManager entityManager = TypeRegistry.Resolve<IEntityManager>();
            // Without a registered entity manager, the collision has no effect at all.
            if (entityManager == null) { return; }

            bool dealDamage = false, destroyAfterDamage = false;

            EntityType entityType = entityManager.GetEntityType(go);
            switch (entityType)
            {
                case EntityType.Player:
                    dealDamage = DamagePlayer;
                    destroyAfterDamage = DestroyOnContactPlayer;
                    break;
                case EntityType.Npc:
                    dealDamage = DamageEnemy;
                    destroyAfterDamage = DestroyOnContactEnemy;
                    break;
                case EntityType.World:
                    dealDamage = DamageObject;
                    destroyAfterDamage = DestroyOnContactWorld;

                    // some projectiles spawn slightly behind the terrain they are on
                    // this blocks their ability to "hit" that same object they were spawned on
                    if (_attachedToSpawner != null && go == _attachedToSpawner.gameObject && TimeAlive < _attachedToSpawner.IgnoreCollisionProjectileDuration)
                    {
                        return;
                    }

                    // The environment event is sent before DoDestroy runs below.
                    if (destroyAfterDamage)
                    {
                        this.SendExplicitEvent(new CollisionWithEnvironmentEvent(point, go.tag));
                    }
                    else if (StickInWorldOnContact)
                    {
                        OnStuckInWorld(go, point, hitNormal);
                    }

                    break;
                // Other entity types are neither damaged nor destroyed, but still get the
                // stay-alive event.
                default:
                    dealDamage = false;
                    destroyAfterDamage = false;
                    break;
            }

            bool dealEffect = false;

            if (dealDamage)
            {
                // Whether TryDealDamage reports success decides if the destroy effect plays.
                dealEffect = entityManager.TryDealDamage(this, go, DamageAmount, DamageEffect, point, hitNormal, DamageType);
            }

            if (destroyAfterDamage)
            {
                DoDestroy(point, dealEffect);
            }

            if (!_isDestroyed)
            {
                this.SendExplicitEvent(new CollisionStayAliveEvent(point, hitNormal));
            }
        }

        /// <summary>
        /// Marks the projectile as a point of interest and subscribes it to interaction and
        /// level-load events; the first collider found here is the one checked for visibility in
        /// DoDestroy.
        /// </summary>
        void Start()
        {
            PointOfInterest pointOfInterest = HelperFunctions.EnsureComponent<PointOfInterest>(this);
            pointOfInterest.Type = PointOfInterestType.Shiny;
            
            Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);
            Events.RegisterEventHandler<CollisionInteractionEvent>(OnCollisionInteraction);

            _collider = GetComponentInChildren<Collider>();

            ApplicationEvents.Node.RegisterEventHandler("before_load_level", OnBeforeLoadLevel);
        }

        void OnDestroy()
        {
            // Skips removal when the application event object no longer exists.
            if (!ApplicationEvents.HasInstance) { return; }
            ApplicationEvents.Node.RemoveEventHandler("before_load_level", OnBeforeLoadLevel);
        }

        private void OnBeforeLoadLevel()
        {
            // Inactive projectiles are skipped, and active ones are removed without an effect.
            if (gameObject.activeSelf)
            {
                DoDestroy(false);
            }
        }

        private void OnSwipeInteraction(SwipeInteractionEvent e)
        {
            if (!ImmuneToSwipe)
            {
                // Swipes are accepted only when ImmuneToSwipe is off; it defaults to on.
                e.Accept();
                ReactToSwipe();
            }
        }

        void Update()
        {
            // Example: with Lifetime 10, the first Update after TimeAlive reaches 10 destroys the
            // projectile with its effect; a missing GameConfiguration or a position below the
            // level's DeathY does the same.
            if ((Lifetime > 0.0f && TimeAlive >= Lifetime) || GameConfiguration.Instance == null ||
                transform.position.y < GameConfiguration.Instance.ActiveLevelSettings.DeathY)
            {
                DoDestroy(true);
            }
            else
            {
                if (!_isStuckInWorld)
                {
                    SpecializedUpdate();
                    if (UseGravity)
                    {
                        // Velocity is updated before position. Example: with gravity y -9.81 and
                        // deltaTime 0.02, the vertical speed drops by 0.1962 each frame.
                        Velocity += Physics.gravity * Time.deltaTime;
                    }
                    transform.position += Velocity * Time.deltaTime;
                    TimeAlive += Time.deltaTime;
                }
                else
                {
                    // A stuck projectile does not move, and its rotation is pinned each frame to
                    // the value captured when it stuck.
                    transform.rotation = _stuckInWorldRotation;
                }
            }
        }

        private void ReactToSwipe()
        {
            if (_swipeReturnsToParent)
            {
                LaunchBackToParent();
            }
            else
            {
                DoDestroy();
            }
        }

        private void LaunchBackToParent()
        {
            if (transform.parent != null)
            {
                // Sends the projectile toward the parent's current position so it arrives after
                // DefaultLaunchTimeToTarget seconds.
                HelperFunctions.LaunchAndHitExactTime(transform, transform.parent.position, DefaultLaunchTimeToTarget);
            }
            else
            {
                Debug.DebugMelbetix.LogError("Launching back to parent failed because transform.parent is null");
            }
        }

        private void OnCollisionInteraction(CollisionInteractionEvent e)
        {
            // Interaction events use the projectile's own position as the hit point, not a
            // measured contact.
            OnCollisionWith(e.SourceObject, gameObject.transform.position, e.Normal);
        }

        void OnCollisionEnter(Collision collision)
        {
            if (enabled)
            {
                // Only the first contact point and normal are used.
                OnCollisionWith(collision.collider.gameObject, collision.contacts[0].point, collision.contacts[0].normal);
            }
        }

        #region Stuck in World

        /// <summary>
        /// Casts a ray from 2 units above the hit point straight down for 2 units, against the hit
        /// object's layer only. Example: a hit at y 5 tests from y 7 down to y 5, and the
        /// projectile snaps to the surface only if that same object is hit.
        /// </summary>
        void OnStuckInWorld(GameObject go, Vector3 point, Vector3 hitNormal)
        {
            _isStuckInWorld = true;
            RaycastHit hitInfo;
            if (Physics.Raycast(new Ray(point + Vector3.up * 2, Vector3.down), out hitInfo, 2f, 1 << go.layer) &&
                hitInfo.collider.gameObject == go)
            {
                transform.position = hitInfo.point;
            }
            else
            {
                transform.position = point;
            }

            if (StuckInWorldLifetime > 0.0f)
            {
                HelperFunctions.DelayAction(this, () =>
                {
                    // The delayed destroy plays its effect only when DamageObject is set.
                    DoDestroy(DamageObject);
                }, StuckInWorldLifetime);
            }

            SetStuckPartsEnabled(false);
            GetComponent<Collider>().enabled = false;
            // Captured after the rotation components are disabled, so Update can hold this pose.
            _stuckInWorldRotation = transform.rotation;

            this.SendExplicitEvent(new ProjectileStuckInWorldEvent(StuckInWorldLifetime, point, hitNormal));
        }

        #endregion

        #region Event classes
        /// <summary>
        /// Sent when a projectile hits something and is not destroyed by it.
        /// </summary>
        public class CollisionStayAliveEvent : CoreEvent
        {
            public CollisionStayAliveEvent(Vector3 hitPosition, Vector3 hitNormal)
            {
                HitPoint = hitPosition;
                HitNormal = hitNormal;
            }

            public Vector3 HitPoint { get; private set; }
            public Vector3 HitNormal { get; private set; }
        }

        /// <summary>
        /// Sent on a world hit that destroys the projectile, carrying the hit object's tag.
        /// </summary>
        public class CollisionWithEnvironmentEvent : CoreEvent
        {
            public CollisionWithEnvironmentEvent(Vector3 hitPosition, string environmentTypeTag)
            {
                HitPoint = hitPosition;
                EnvironmentTypeTag = environmentTypeTag;
            }

            public Vector3 HitPoint { get; private set; }
            public string EnvironmentTypeTag { get; private set; }
        }
        
        /// <summary>
        /// Sent on sticking, carrying how long the projectile will stay stuck plus the contact
        /// point and normal.
        /// </summary>
        public class ProjectileStuckInWorldEvent : CoreEvent
        {
            public ProjectileStuckInWorldEvent(float stuckTime, Vector3 hitPoint, Vector3 hitNormal)
            {
                StuckTime = stuckTime;
                HitPoint = hitPoint;
                HitNormal = hitNormal;
            }

            public float StuckTime { get; private set; }
            public Vector3 HitPoint { get; private set; }
            public Vector3 HitNormal { get; private set; }
        }
        #endregion
    }
}
