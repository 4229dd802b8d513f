/*
 * Fires salvos of pooled projectiles from a launch point and copies this component's settings onto
 * each projectile and its mover before it moves. Salvos come from four paths: the repeated
 * DoUpdate tick (gated by the enabled flag, player distance and cooldown), the FireSingleSalvo
 * shared trigger, direct calls to Spawn, or an external sequencer that also passes a cooldown.
 * Start subscribes to the input triggers, seeds the spawn clock, places the top effect and
 * registers the prefab with PrefabPooler. OnEnable schedules DoUpdate and OnDisable cancels it.
 * _nextSpawn and _lastSpawn are shared by Spawn, OnEnable and DoUpdate to keep the cooldown
 * rhythm. Registering, taking and returning pooled objects all use GetProperPrefab() as the key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melbetix.Unity.Animation;
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Entities;
using Melbetix.Unity.Events;
using Melbetix.Unity.Utility;
using UnityEngine;
using UnityEngine.Serialization;
using Melbetix.SuperLucky.Config;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Interactions;
using Vector3 = UnityEngine.Vector3;
using Mathf = UnityEngine.Mathf;

namespace Melbetix.Unity.ProjectileSystem
{
    using Physics = UnityEngine.Physics;
    using Animator = UnityEngine.Animator;
    public class ProjectileSpawner : MonoBehaviour
    {
        /// <summary>
        /// No new projectiles will spawn, but they will continue to move on
        /// </summary>
        public static bool DisableAllProjectileSpawning = false;
        
        /// <summary>
        /// Used for every MoverType except Laser, which uses LaserPrefab instead; see
        /// GetProperPrefab.
        /// </summary>
        public Projectile ProjectilePrefab;
        public Projectile LaserPrefab;
        /// <summary>
        /// Effect name played once per projectile at the launch position with the launch rotation;
        /// empty plays nothing.
        /// </summary>
        public string SpawnEffect;

        /// <summary>
        /// Seconds between automatic salvos; Spawn overwrites it when sequencer-controlled and
        /// given a positive value.
        /// </summary>
        public float Cooldown = 1f;
        [Tooltip("-1 to disable")]
        public float TriggerRadius = -1f;
        [Tooltip("The rate at which the spawner turns to face the player. (-1 = disabled)")]
        public float TurnTowardsPlayerLerpSpeed = -1f;
        public bool StartEnabled = true;
		
        [SharedTrigger(VisualLinkType.Trigger, false)]
        public string StartTrigger;
        [SharedTrigger(VisualLinkType.Trigger, false)]
        public string StopTrigger;
        [SharedTrigger(VisualLinkType.Trigger, false)]
        public string FireSingleSalvo;
        [SharedTrigger(VisualLinkType.Trigger, true), Tooltip("Output trigger sent whenever we spawn our projectiles")]
        public string FireTrigger;

        [Tooltip("The position and rotation from which the projectile is launched. None = this.transform")]
        public Transform LaunchPoint;
        [Tooltip("Angle to align fired projectiles to immediately after spawning")]
        public float LaunchAngle;
        /// <summary>
        /// When true, DoUpdate never spawns; salvos come only from Spawn calls or FireSingleSalvo.
        /// </summary>
        public bool IsControlledBySequencer;

        [Header("Projectile Settings")]
        public ProjectileMover.ProjectileMoverType MoverType;
        /// <summary>
        /// Spawned objects are reparented only when this is true and _parentTransform is assigned.
        /// </summary>
        [SerializeField] private bool _useParent = false;
        [SerializeField] private Transform _parentTransform;
        [Tooltip("How long to ignore collision between projectile spawner, root.transform, and projectile")]
        public float IgnoreCollisionProjectileDuration = 1f;
        public float DelayLerpTime = 0f;

        public Vector3 Size = Vector3.one;
        public float Speed = 1f;
        public float Lifetime = 15;
        public bool UseGravity = true;
        public bool LockVertical;
        [Tooltip("Amount of circle to spread shots evenly (0 - 360)")]
        public float MaxSpreadDegrees = 0;
        public bool DamageObject;
        public bool StickInWorldOnContact;

        [Header("Projectile Lerp")]
        [Tooltip("How quickly we lerp our forward vector to point towards the player (-1 to disable)")]
        public float FollowPlayerLerpSpeed = -1; //<Project to ground requires this
        [Tooltip("Surge increases acceleration by a set amount each frame. -1 to disable")]
        public float FollowPlayerLerpSurge = .025f;
        public float SeekPlayerDistance = 30f;

        [Header("Spread")]
        [Tooltip("Number of shots to fire in a spread pattern")]
        public int NumShots = 1;

        [Header("Damage")]
        public bool DamagePlayer = true;
        public bool DamageEnemy = true;
        public int DamageAmount = 1;
        public string DamageEffect = "Mine Explode";
        public DamageType DamageType = DamageType.Default;

        [Header("Destroy")]
        public bool DestroyOnContactPlayer = true;
        public bool DestroyOnContactEnemy = true;
        public bool DestroyOnContactWorld = true;
        public bool ImmuneToSwipe = true;
        public string DestroyEffect = "SmokePuff3D";
        public float StuckInWorldLifetime = 1f;

        [Header("Forward")] 
        public GameObject ForwardTopEffect;
        
        [Header("Bounce")]
        public GameObject BounceTopEffect;
        public float BounceHeight = 3.5f;
        public float BounceHeightVariance = 0;
        [Tooltip("If true, then after the first bounce the absolute Y position is tracked and each subsequent bounce brings the projectile back to that height")]
        public bool MaintainAbsoluteHeight;

        [Header("SeekPlayer")]
        public GameObject SeekPlayerTopEffect;

        [Header("FollowSurface")]
        public GameObject FollowSurfaceTopEffect;
        public bool AlignToSurfaceNormal;
        [Tooltip("Start airborne (allowing gravity to pull us back to surface)")]
        public bool Airborne;
        
        [Header("Waveform")]
        public GameObject WaveformTopEffect;
        public float VerticalSinWaveScale;
        public float HorizontalSinWaveScale = 1f;
        [Range(0.0f, 10f)]
        public float VerticalSinWaveFrequency = 1;
        [Range(0.0f, 10f)]
        public float HorizontalSinWaveFrequency = 1f;
        public bool HorizontalUseCos;
        public bool VerticalUseCos;

        [Header("Spline")]
        public GameObject SplineTopEffect;
        public Spline FollowSpline;
        public bool DestroyOnEnd = false;
        public bool GoBackwards = false;
        /// <summary>
        /// Spline animators handed out by SetupProjectile; CleanupProjectiles removes an entry only
        /// after it compares equal to null.
        /// </summary>
        private readonly List<MelbetixSplineAnimator> _spawnedSplineProjectiles = new List<MelbetixSplineAnimator>();

        [Header("Laser")]
        public GameObject LaserTopEffect;
        public float RaycastDistance = 100;
        [Tooltip("Cast a ray to update beam collision every X seconds (0 to disable limiter)")]
        public float RaycastFrequency;
        public string ImpactFx = "SmokePuff3D";
        
        /// <summary>
        /// Divided by Speed in AnimateSpawnerIfInactive to get how long a projectile needs to clear
        /// the launcher.
        /// </summary>
        private float _distanceToLeaveLauncher = 0.6f;

        [SerializeField] private Animator _spawnerAnimator;
        [SerializeField, FormerlySerializedAs("_mouthOpenClip")] private AnimationClip _launcherOpenClip;
        /// <summary>
        /// Stays 0 when no clip is assigned, so the open animation is then only started once the
        /// spawn time has passed.
        /// </summary>
        private float _launcherOpenClipLength;

        [SerializeField] private MeshRenderer _innerFlame;

        [SerializeField] private GameObject _effectsParent;
        private GameObject _spawnerTopEffect;
        
        private bool _enabled = false;
        private bool _isTriggered = false;
        /// <summary>
        /// Earliest Time.time at which DoUpdate may fire the next automatic salvo.
        /// </summary>
        private float _nextSpawn = -1f;
        /// <summary>
        /// Holds the previous scheduled spawn time taken from _nextSpawn, not the moment Spawn ran.
        /// </summary>
        private float _lastSpawn = -1f;
        private DelayedWorkAction _delayedWork;

        private void SpecializedUpdate()
        {
            switch (MoverType)
            {
                case ProjectileMover.ProjectileMoverType.Spline:
                    CleanupProjectiles();
                    break;
                default:
                    break;
            }
        }
        
        /// <summary>
        /// Spreads NumShots evenly over MaxSpreadDegrees around the spawner's up axis, centred on
        /// each projectile's forward. Example: 3 shots over 90 degrees gives a step of 90/2 = 45
        /// and angles -45, 0, 45. For exactly 360 the divisor is NumShots, so 4 shots step 90
        /// degrees (-180, -90, 0, 90) and the last shot does not overlap the first. One shot with a
        /// spread of 90 uses a divisor of 1 and fires at -45.
        /// </summary>
        private Projectile[] DefaultSpawn()
        {
            var spawnedProjectiles = new List<Projectile>();
                    
            var degreesBetweenProjectiles = MaxSpreadDegrees / Mathf.Max(MaxSpreadDegrees == 360 ? NumShots : NumShots - 1, 1);
            float xRotation = -MaxSpreadDegrees/2;

            for (int i = 0; i < NumShots; i++)
            {
                var projectile = SpawnProjectile();
                // A null projectile comes from DisableAllProjectileSpawning or an empty pool;
                // xRotation does not advance, so the next shot takes this angle.
                if (projectile == null)
                    continue;
                        
                // modify xRotation
                Vector3 direction = Quaternion.AngleAxis(xRotation, transform.up) * projectile.transform.forward;
                projectile.transform.rotation = Quaternion.LookRotation(direction, projectile.transform.up); ;
                xRotation += degreesBetweenProjectiles;

                // add the projectile to the list to return
                spawnedProjectiles.Add(projectile);
            }

            return spawnedProjectiles.ToArray();
        }

        /// <summary>
        /// A spawnerCooldown of -1 (or any non-positive value) leaves Cooldown unchanged.
        /// </summary>
        public Projectile[] Spawn(float spawnerCooldown = -1f)
        {
            _lastSpawn = _nextSpawn;

            if (IsControlledBySequencer)
            {
                UpdateSpawnerCooldownForSequencePlay(spawnerCooldown);
            }

            // Keeps the rhythm when called within one cooldown of the scheduled time and restarts
            // from now otherwise. Example with Cooldown 1 and _nextSpawn 10: a call at 10.3 gives
            // 11, and a call at 12.5 gives 13.5. An early call at 9.5 also gives 11, because the
            // difference is negative.
            _nextSpawn = Time.time - _nextSpawn < Cooldown ? _nextSpawn + Cooldown : Time.time + Cooldown;
            
            AnimateSpawnerIfInactive();

            // The output trigger goes out before any projectile exists, and even if none are
            // created.
            if (!string.IsNullOrEmpty(FireTrigger))
            {
                Events.SharedTrigger.Send(FireTrigger, gameObject, ClockworkTriggerType.Manual);
            }

            return DefaultSpawn();
        }

        /// <summary>
        /// When playing a partner, Sequencer will automatically update our Cooldown duration based on BPM.
        /// </summary>
        private void UpdateSpawnerCooldownForSequencePlay(float spawnerCooldown)
        {
            if (spawnerCooldown > 0)
            {
                Cooldown = spawnerCooldown;
            }
        }

        /// <summary>
        /// Closes the launcher after a projectile has cleared it, but only when the cooldown is
        /// long enough to fit the close delay plus an open and a close clip. Example: Speed 2 gives
        /// 0.6/2 = 0.3 s; with a 0.25 s clip the close is scheduled only if Cooldown &gt; 0.8.
        /// DoUpdate sets LaunchFront back to true just before the next spawn. With Speed 0 the
        /// delay becomes float infinity and nothing is scheduled.
        /// </summary>
        private void AnimateSpawnerIfInactive()
        {
            // We use the time it takes the projectile to get far enough away that it reaches the next spawner
            float closeDoorDelay = _distanceToLeaveLauncher / Speed;
            
            if (Cooldown > closeDoorDelay + _launcherOpenClipLength * 2)
            {
                StartCoroutine(AnimateWithDelay("LaunchFront", false, closeDoorDelay));
            }
        }

        /// <summary>
        /// Takes one object from the pool at the launch point, optionally reparents it and
        /// configures it; returns null when spawning is disabled, the pool yields nothing or the
        /// object has no Projectile.
        /// </summary>
        private Projectile SpawnProjectile()
        {
            if (DisableAllProjectileSpawning)
                return null;
            
            Quaternion desiredRotation = LaunchPoint ? LaunchPoint.rotation : transform.rotation;

            // A non-zero LaunchAngle replaces the LaunchPoint rotation with one built from this
            // transform's axes. Rotating forward by -LaunchAngle about right pitches it upward for
            // positive angles. Cross(direction, right) gives a matching up vector (forward × right
            // = up).
            if (LaunchAngle != 0f)
            {
                var rotation = Quaternion.AngleAxis(-LaunchAngle, transform.right);

                var direction = rotation * transform.forward;
                var up = Vector3.Cross(direction, transform.right);

                desiredRotation = Quaternion.LookRotation(direction, up);
            }

            if (!string.IsNullOrEmpty(SpawnEffect))
            {
                Effect.PlayUnattached(SpawnEffect, LaunchPoint ? LaunchPoint.position : transform.position, desiredRotation);
            }

            
            // The launch position still comes from LaunchPoint even when LaunchAngle overrides the
            // rotation.
            GameObject pooledObject = PrefabPooler.Instance.GetPooledPrefab(GetProperPrefab(), LaunchPoint ? LaunchPoint.position : transform.position, desiredRotation);
            if (pooledObject == null)
                return null;
            
            if (_useParent && _parentTransform != null)
            {
                pooledObject.transform.parent = _parentTransform;
            }

            Projectile spawnedProjectile = pooledObject.GetComponent<Projectile>();
            if (spawnedProjectile != null)
            {
                SetupProjectile(spawnedProjectile);
            }

            return spawnedProjectile;
        }

        /// <summary>
        /// Called once from Start. Pool sizes come from the active level settings. Nothing is
        /// registered when GetProperPrefab returns null.
        /// </summary>
        private void RegisterProjectile()
        {
            var prefab = GetProperPrefab();
            if (prefab != null)
            {
                LevelSettings settings = GameConfiguration.Instance.ActiveLevelSettings;
                PrefabPooler.Instance.RegisterPrefab(prefab,
                    CreatePooledInstance,
                    ResetPooledInstance,
                    settings.ProjectilePoolDefaultSize,
                    settings.ProjectilPoolGrowSize);
            }
        }

        private GameObject CreatePooledInstance(GameObject prefab)
        {
            return Instantiate(prefab);
        }

        /// <summary>
        /// Applied by the pooler to recycled instances: stops the projectile and clears leftover
        /// Rigidbody velocity so a reused object does not inherit its previous motion.
        /// </summary>
        private void ResetPooledInstance(GameObject go)
        {
            Projectile projectile = go.GetComponent<Projectile>();
            if (projectile != null)
            {
                projectile.Stop();
            }

            Rigidbody rb = go.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.velocity = Vector3.zero;
            }
        }
        
        /// <summary>
        /// Uses the current prefab as the pool key, matching the key used when the object was
        /// taken.
        /// </summary>
        public void ReturnProjectile(Projectile p)
        {
            PrefabPooler.Instance.ReturnPooledPrefab(GetProperPrefab(), p.gameObject);
        }
        
        /// <summary>
        /// Chooses by MoverType: Laser requires LaserPrefab and every other type requires
        /// ProjectilePrefab; a missing match yields null.
        /// </summary>
        private GameObject GetProperPrefab()
        {
            if (ProjectilePrefab != null && MoverType != ProjectileMover.ProjectileMoverType.Laser)
            {
                return ProjectilePrefab.gameObject;
            }
            else if (LaserPrefab && MoverType == ProjectileMover.ProjectileMoverType.Laser)
            {
                return LaserPrefab.gameObject;
            }

            return null;
        }

        /// <summary>
        /// Binds the projectile to this spawner, applies all settings, starts spline following when
        /// needed and disables physics contacts with the spawner's own colliders.
        /// </summary>
        private void SetupProjectile(Projectile p)
        {
            if (p != null)
            {
                p.InitializeWithSpawner(this);
				
                // Figure out stationary parent. 
                Transform parentTransform = p.transform;
                Rigidbody rigidbodyUpwardParent = HelperFunctions.FindComponentUpwards<Rigidbody>(this, false);
                if (rigidbodyUpwardParent != null)
                {
                    parentTransform = rigidbodyUpwardParent.transform;
                }

                SetProjectileValues(p);

                // Spline projectiles get this spawner's Speed and direction and are tracked so
                // CleanupProjectiles can end them.
                if (MoverType == ProjectileMover.ProjectileMoverType.Spline)
                {
                    MelbetixSplineAnimator projectileSpline =
                        p.GetComponent<MelbetixSplineAnimator>();
                    if (projectileSpline != null)
                    {
                        _spawnedSplineProjectiles.Add(projectileSpline);
                        projectileSpline.Speed = Speed;
                        projectileSpline.GoBackwards = GoBackwards;
                        projectileSpline.StartFollowingSpline(FollowSpline, true);
                    }
                    else
                    {
                        DebugMelbetix.LogError(
                            "Projectile spawned with ProjectileMover.ProjectileMoverType.Spline but no MelbetixSplineAnimator component was found.");
                    }
                }

                // Ignores collision between every collider under this spawner and the projectile's
                // collider, so shots are not stopped by the launcher they leave.
                Collider[] spawnerColliders = gameObject.GetComponentsInChildren<Collider>();
                Collider projectileCollider = p.GetComponent<Collider>();
                foreach (var coll in spawnerColliders)
                {
                    Physics.IgnoreCollision(coll, projectileCollider);
                }
            }
        }

        /// <summary>
        /// Mover fields are all assigned before WarmUp, and Projectile fields and scale before
        /// ResetState, so both calls see this spawner's values rather than ones left from a
        /// previous pooled use.
        /// </summary>
        private void SetProjectileValues(Projectile p)
        {
            ProjectileMover projectileMover = p.GetComponent<ProjectileMover>();

            if (projectileMover)
            {
                projectileMover.MoverType = MoverType;
                projectileMover.Speed = Speed;
                projectileMover.FollowPlayerLerpSpeed = FollowPlayerLerpSpeed;
                projectileMover.DelayLerpTime = DelayLerpTime;
                projectileMover.SeekPlayerDistance = SeekPlayerDistance;
                projectileMover.BounceHeight = BounceHeight;
                projectileMover.MaintainAbsoluteHeight = MaintainAbsoluteHeight;
                projectileMover.AlignToSurfaceNormal = AlignToSurfaceNormal;
                projectileMover.Airborne = Airborne;
                projectileMover.VerticalSinWaveScale = VerticalSinWaveScale;
                projectileMover.HorizontalSinWaveScale = HorizontalSinWaveScale;
                projectileMover.VerticalSinWaveFrequency = VerticalSinWaveFrequency;
                projectileMover.HorizontalSinWaveFrequency = HorizontalSinWaveFrequency;
                projectileMover.HorizontalUseCos = HorizontalUseCos;
                projectileMover.VerticalUseCos = VerticalUseCos;
                projectileMover.LockVertical = LockVertical;
                projectileMover.BounceHeightVariance = BounceHeightVariance;
                projectileMover.WarmUp();
            }
            
            p.UseGravity = UseGravity;
            p.DamagePlayer = DamagePlayer;
            p.DamageEnemy = DamageEnemy;
            p.DamageObject = DamageObject;
            p.DamageAmount = DamageAmount;
            p.DamageEffect = DamageEffect;
            p.DamageType = DamageType;
            p.DestroyOnContactPlayer = DestroyOnContactPlayer;
            p.DestroyOnContactEnemy = DestroyOnContactEnemy;
            p.DestroyOnContactWorld = DestroyOnContactWorld;
            p.ImmuneToSwipe = ImmuneToSwipe;
            p.StickInWorldOnContact = StickInWorldOnContact;
            p.DestroyEffect = DestroyEffect;
            p.Lifetime = Lifetime;
            p.StuckInWorldLifetime = StuckInWorldLifetime;

            p.transform.localScale = Size;
            p.ResetState();

            // Laser settings are applied only when MoverType is Laser and the object has a
            // ProjectileLaser.
            if (MoverType == ProjectileMover.ProjectileMoverType.Laser)
            {
                ProjectileLaser laser = p.gameObject.GetComponent<ProjectileLaser>();
                if (laser != null)
                {
                    laser.RaycastDistance = RaycastDistance;
                    laser.RaycastFrequency = RaycastFrequency;
                    laser.ImpactFx = ImpactFx;
                    laser.FollowPlayerLerpSurge = FollowPlayerLerpSurge;
                }
            }
        }
        
        /// <summary>
        /// Runs after the first OnEnable, so _nextSpawn set here replaces the value OnEnable
        /// computed and lets the first salvo fire on the first eligible tick.
        /// </summary>
        private void Start()
        {
            Events.SharedTrigger.Listen(this, OnStartTrigger, StartTrigger);
            Events.SharedTrigger.Listen(this, OnStopTrigger, StopTrigger);
            Events.SharedTrigger.Listen(this, OnFireSingleSalvo, FireSingleSalvo);
            _enabled = StartEnabled;
            _nextSpawn = Time.time;
            
            // Copies the projectile effect's flame material onto the spawner's inner flame so both
            // look alike for the chosen MoverType.
            GameObject projectileEffect = ProjectilePrefab != null ? ProjectilePrefab.GetComponent<ProjectileMover>().GetActiveEffect(MoverType) : null;

            if (projectileEffect != null)
            {
                var projectileInnerFlame = projectileEffect.GetComponentInChildren<MeshRenderer>();
                
                if (_innerFlame != null && _innerFlame.material != null && projectileInnerFlame != null)
                    _innerFlame.material = projectileInnerFlame.sharedMaterial;
            }
            
            SetTopEffect();

            if (_launcherOpenClip != null)
                _launcherOpenClipLength = _launcherOpenClip.length;
            
            // Registration comes last in Start; the pool key depends on MoverType and the prefab
            // fields as they are at this moment.
            RegisterProjectile();
        }

        /// <summary>
        /// Sets the top effect according to the projectile MoverType
        /// </summary>
        private void SetTopEffect() 
        {
            switch (MoverType)
            {
                case ProjectileMover.ProjectileMoverType.Forward:
                    _spawnerTopEffect = ForwardTopEffect;
                    break;
                case ProjectileMover.ProjectileMoverType.Bounce:
                    _spawnerTopEffect = BounceTopEffect;
                    break;
                case ProjectileMover.ProjectileMoverType.SeekPlayer:
                    _spawnerTopEffect = SeekPlayerTopEffect;
                    break;
                case ProjectileMover.ProjectileMoverType.FollowSurface:
                    _spawnerTopEffect = FollowSurfaceTopEffect;
                    break;
                case ProjectileMover.ProjectileMoverType.Waveform:
                    _spawnerTopEffect = WaveformTopEffect;
                    break;
                case ProjectileMover.ProjectileMoverType.Spline:
                    _spawnerTopEffect = SplineTopEffect;
                    break;
                case ProjectileMover.ProjectileMoverType.Laser:
                    _spawnerTopEffect = LaserTopEffect;
                    break;
                default:
                    break;
            }

            if (_spawnerTopEffect != null)
            {
                _spawnerTopEffect = Instantiate(_spawnerTopEffect, gameObject.transform.position + (Vector3.up * 2.5f), gameObject.transform.rotation);
                _spawnerTopEffect.transform.parent = gameObject.transform;
            }
        }

        /// <summary>
        /// Creates the repeated DoUpdate job only if none is active. Re-enabling cannot bypass the
        /// cooldown. Example: _lastSpawn 10 and Cooldown 2 re-enabled at 11 gives _nextSpawn 12.
        /// </summary>
        private void OnEnable()
        {
            if (_delayedWork == null)
            {
                _delayedWork = new DelayedWorkAction(this, DoUpdate);
                DelayedWork.AddRepeated(_delayedWork, 20);
            }
            _nextSpawn = Mathf.Max(Time.time, _lastSpawn + Cooldown);
        }
        
        /// <summary>
        /// Invalidates the job and drops the reference so the next OnEnable schedules a fresh one.
        /// </summary>
        private void OnDisable()
        {
            if (_delayedWork != null)
            {
                _delayedWork.InvalidateTargetObject();
                _delayedWork = null;
            }
        }
        
        /// <summary>
        /// With no active player the position falls back to zero, turning is skipped and
        /// _isTriggered becomes false.
        /// </summary>
        private void DoUpdate()
        {
            IPlayer player = TypeRegistry.Resolve<IEntityManager>().GetActivePlayer();
            Vector3 playerPosition = player != null ? player.GetTransform().position : Vector3.zero;

            SpecializedUpdate();

            if (TurnTowardsPlayerLerpSpeed > 0)
            {
                if (player != null)
                {
                    transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(playerPosition - transform.position), TurnTowardsPlayerLerpSpeed * Time.deltaTime);
                }
            }
            
            // Check if we are close enough to the player to spawn projectiles
            if (TriggerRadius > 0 && player != null)
            {
                // If this is the first frame we were triggered
                // Also hacky, we put this here so that projectiles will spawn instantly
                // if the player's feet are already within the trigger.
                if (!_isTriggered)
                    _nextSpawn = Mathf.Max(Time.time, _lastSpawn + Cooldown);
                
                // Squared distances avoid a square root; a radius of 5 accepts sqrMagnitude up to
                // 25.
                _isTriggered = (transform.position - playerPosition).sqrMagnitude <=
                               TriggerRadius * TriggerRadius;
            }
            else if (TriggerRadius <= 0 && player != null)
            {
                _isTriggered = true;
            }
            else
            {
                _isTriggered = false;
            }

            // Preventing the spawner from starting the spawn animation too soon
            if (!_enabled || !_isTriggered || Time.time < _nextSpawn || IsControlledBySequencer)
            {
                if (Time.time > _nextSpawn - _launcherOpenClipLength && _spawnerAnimator != null)
                    _spawnerAnimator.SetBool("LaunchFront", true);
                
                return;
            }

            // The global DisableProjectileSpawners switch blocks Spawn without advancing
            // _nextSpawn, so every later tick tries again.
            if (_enabled && !GameConfiguration.Instance.DisableProjectileSpawners)
            {
                Spawn();
            }
        }

        /// <summary>
        /// Animates the spawner after delay
        /// </summary>
        /// <param name="openBoolName"></param>
        /// <param name="isOpen"></param>
        /// <param name="delay"></param>
        /// <returns></returns>
        private IEnumerator AnimateWithDelay(string openBoolName, bool isOpen, float delay)
        {
            yield return new WaitForSeconds(delay);

            if (_spawnerAnimator != null)
            {
                _spawnerAnimator.SetBool(openBoolName, isOpen);
            }
        }
        
        private void OnStartTrigger()
        {
            _enabled = true;
        }

        /// <summary>
        /// Only affects automatic firing from DoUpdate; FireSingleSalvo and direct Spawn calls
        /// still fire.
        /// </summary>
        private void OnStopTrigger()
        {
            _enabled = false;
        }

        /// <summary>
        /// Fires immediately regardless of _enabled, player distance or cooldown, but still moves
        /// _nextSpawn through Spawn's timing rule.
        /// </summary>
        private void OnFireSingleSalvo()
        {
            Spawn();
        }

        /// <summary>
        /// Draws the trigger links and, for Forward shots that pass through the world, a range line
        /// of half Speed times Lifetime plus 0.75. Example: Speed 4 and Lifetime 15 draw 30.75
        /// units.
        /// </summary>
        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawInputTrigger(StartTrigger, this);
            VisualLinkManager.DrawInputTrigger(StopTrigger, this);
            VisualLinkManager.DrawOutputTrigger(FireTrigger, this);

            if (MoverType == ProjectileMover.ProjectileMoverType.Forward && !DestroyOnContactWorld)
            {
                float zLength = (Speed * Lifetime) / 2f + 0.75f;

                DrawProjectileLine(new Vector3(0, 0, zLength));
            }
        }

        private void DrawProjectileLine(Vector3 lineTarget)
        {
            // The line is drawn in the spawner's local space, so it follows its position, rotation
            // and scale along local +Z.
            Gizmos.matrix = this.transform.localToWorldMatrix; //gets the relative matrix

            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(Vector3.zero, lineTarget);
        }

        /// <summary>
        /// Editor-time guard that keeps DefaultSpawn's divisor and angle range valid.
        /// </summary>
        private void OnValidate()
        {
            NumShots = Mathf.Max(1, NumShots);
            MaxSpreadDegrees = Mathf.Clamp(MaxSpreadDegrees, 0, 360);
        }
        
        /// <summary>
        /// Walks the list backward so RemoveAt does not skip the entry that shifts into the freed
        /// index. Projectiles that reached the end are destroyed only when DestroyOnEnd is set.
        /// </summary>
        private void CleanupProjectiles()
        {
            for (int i = _spawnedSplineProjectiles.Count - 1; i >= 0; i--)
            {
                MelbetixSplineAnimator splineAnimator = _spawnedSplineProjectiles[i];
                if (splineAnimator == null)
                {
                    _spawnedSplineProjectiles.RemoveAt(i);
                }
                else if (DestroyOnEnd && splineAnimator.ReachedEnd)
                {
                    Projectile p = splineAnimator.GetComponent<Projectile>();
                    if (p != null)
                    {
                        p.DoDestroy(true);
                    }
                }
            }
        }
    }
}
