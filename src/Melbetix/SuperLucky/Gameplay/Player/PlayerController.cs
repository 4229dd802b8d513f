/*
 * Drives the player's body one fixed step at a time. Each step copies the Rigidbody velocity into
 * a working velocity, casts for ground, then either hands the step to the Motor mapped to the
 * current controller state or runs its own climbing, burrowing or walking code, and finally writes
 * the velocity back to the body or moves the transform directly. Jumps, burrows and stomps first
 * send cancellable attempt events to the controller's own Events, the ground collider and the
 * touching triggers, and only act if no receiver cancels. Damage, knockback, bounce and burrow
 * events arrive through handlers registered in Awake. Death stops all movement until RespawnAfter
 * reloads the checkpoint scene or warps the player back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melbetix.Events;
using Melbetix.SuperLucky.Gameplay.Character;
using Melbetix.SuperLucky.Gameplay.Motors;
using Melbetix.SuperLucky.Gameplay.Npc.Companion;
using Melbetix.SuperLucky.Gameplay.Pickups;
using Melbetix.SuperLucky.Input;
using Melbetix.SuperLucky.Interactions;
using Melbetix.SuperLucky.Utilities;
using Melbetix.Unity.Events;
using SCEPTER;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Player
{
    // The player character. Each fixed step it reads PlayerInputManager and moves its Rigidbody (walking, jumping,
    // climbing a pole, burrowing, gliding), or hands the body to the Motor mapped to its current state; it tells what
    // it touches through PlayerTriggerEvent/PlayerCollisionEvent and reacts to the interaction events sent to it.
    public class PlayerController : Element, Melbetix.Unity.Entities.IPlayer
    {
        /// <summary>
        /// Pairs a controller state with the Motor that should run it. SetControllerState scans the
        /// whole list without stopping, so if several entries match one state, the last one with a
        /// Motor wins.
        /// </summary>
        [Serializable]
        public class StateMotor
        {
            public PlayerControllerState State;
            public Motor Motor;
        }

        public static class JumpTypes
        {
            public const PlayerJumpType HighJump = PlayerJumpType.HighJump;
        }

        /// <summary>
        /// Every Awake overwrites this, so the most recently woken controller is the one returned;
        /// OnDestroy clears it only if it still points at the object being destroyed.
        /// </summary>
        public static PlayerController Instance { get; private set; }

        public Transform GetTransform()
        {
            return transform;
        }
        /// <summary>
        /// Awake fills this only while it is null, so the first controller to wake keeps it.
        /// </summary>
        public static PlayerController PrefabReference { get; set; }
        /// <summary>
        /// Names an animator trigger fired once after an in-scene respawn; RespawnAfter sets it
        /// back to null afterwards, so it affects a single respawn and is not used on the
        /// scene-reload path.
        /// </summary>
        public static string OverrideRespawnEvent;

        /// <summary>
        /// Speeds are in units per second and accelerations in units per second squared, applied
        /// through Vector3.MoveTowards each fixed step.
        /// </summary>
        public float WalkSpeed = 7f;
        public float Acceleration = 40f;
        public float AirAcceleration = 15f;
        /// <summary>
        /// Degrees per second for RotateTowards; at a 0.02 s step, 720 turns the body at most 14.4
        /// degrees per step.
        /// </summary>
        public float TurnSpeed = 720f;
        /// <summary>
        /// Heights in units, not speeds: JumpSpeed turns a height h into the launch speed
        /// sqrt(2·g·h), so with gravity of -9.81 a height of 2.5 gives about 7.0 units per second.
        /// </summary>
        public float JumpHeight = 2.5f;
        public float DoubleJumpHeight = 1.5f;
        /// <summary>
        /// EndBurrowDive launches with half this height.
        /// </summary>
        public float PlatformBounceHeight = 4f;
        /// <summary>
        /// Cap on downward speed in normal flight; UpdateMoving swaps in GlideFallSpeed while
        /// gliding and StompSpeed while stomping.
        /// </summary>
        public float MaxFallSpeed = 25f;
        public float GlideFallSpeed = 2f;
        public float ClimbSpeed = 3f;
        public float BurrowSpeed = 9f;
        public float StompSpeed = 20f;
        /// <summary>
        /// While the body is still rising and less than this long has passed since LastJump,
        /// UpdateGround ignores the ground so the cast cannot snap a fresh jump back onto the
        /// floor.
        /// </summary>
        public float MinTimeAfterJumpBeforeBeingGrounded = 0.2f;
        /// <summary>
        /// Grace period after last touching ground during which a jump press still counts as a
        /// ground jump rather than using the double jump.
        /// </summary>
        public float CoyoteTime = 0.1f;
        /// <summary>
        /// Ground and wall casts start this far above the feet. The ground ray is StepHeight +
        /// GroundSkin long, so with 0.5 and 0.1 it finds ground from 0.5 above the feet down to 0.1
        /// below them.
        /// </summary>
        public float StepHeight = 0.5f;
        public float GroundSkin = 0.1f;
        /// <summary>
        /// Radius of the overlap sphere TryJump uses to find colliders that receive the nearby-jump
        /// event.
        /// </summary>
        public float NearbyRadius = 2f;
        public float BurrowBumpDuration = 0.4f;
        public float DeathRespawnDelay = 2f;
        public float StompKnockBackForce = 15f;
        public float StompKnockBackRadius = 5f;
        public Transform HeadTransform;
        public Collider BodyCollider;
        /// <summary>
        /// Looked up by SetControllerState on every state change to choose ActiveMotor.
        /// </summary>
        public List<StateMotor> StateMotors = new List<StateMotor>();

        /// <summary>
        /// May be null or kinematic; in either case ApplyVelocity moves the transform itself
        /// instead of setting a body velocity.
        /// </summary>
        private Rigidbody _body;
        /// <summary>
        /// Working velocity for the current step. FixedUpdate refreshes it from a dynamic body at
        /// the start and ApplyVelocity writes it back at the end, so changes made in between take
        /// effect in that step.
        /// </summary>
        private Vector3 _velocity;
        /// <summary>
        /// Horizontal target velocity used in place of stick input while an override object
        /// controls the player; zeroed when an override is added and by ClearVelocity.
        /// </summary>
        private Vector3 _externalTargetXZ;
        /// <summary>
        /// Collider found by the last ground cast, null while airborne; jump, burrow and stomp
        /// events are sent to it.
        /// </summary>
        private Collider _ground;
        private Vector3 _groundNormal = Vector3.up;
        /// <summary>
        /// Starts at float.MinValue so the coyote-time check in UpdateMoving fails until the player
        /// has touched ground once.
        /// </summary>
        private float _lastGroundedTime = float.MinValue;
        private float _lastLandTime;
        /// <summary>
        /// Position along the active pole from StartAnchor (0) to EndAnchor (1).
        /// </summary>
        private float _poleParam;
        /// <summary>
        /// Extra burrow speed added to BurrowSpeed until _burrowSpeedModifierEnd; both are set by a
        /// ModifySpeed burrow event.
        /// </summary>
        private float _burrowSpeedModifier;
        private float _burrowSpeedModifierEnd;
        private float _burrowBumpEnd;
        /// <summary>
        /// Destination event kept only while burrowing; cleared on reaching it and whenever
        /// SetControllerState leaves the burrowing state.
        /// </summary>
        private BurrowStateEvent _burrowDestination;
        /// <summary>
        /// MoveState as it was at the start of the current FixedUpdate, so IsOrWasInMoveState can
        /// report a state that changed during the step.
        /// </summary>
        private PlayerMoveState _previousMoveState;
        /// <summary>
        /// Objects currently steering the player. Destroyed Unity objects compare equal to null, so
        /// CleanOverrides drops them; any entry left means UnderExternalControl, and the newest
        /// entry gets first look at damage.
        /// </summary>
        private readonly List<UnityEngine.Object> _controlOverrides = new List<UnityEngine.Object>();
        private readonly List<ClimbingPole> _nearbyPoles = new List<ClimbingPole>();
        /// <summary>
        /// Triggers entered and not yet exited, kept without duplicates; SendToTouching also prunes
        /// null or disabled ones before use.
        /// </summary>
        private readonly List<Collider> _touchingTriggers = new List<Collider>();
        /// <summary>
        /// A held position lock makes FixedUpdate zero the velocity and skip all movement code.
        /// </summary>
        private ExistenceLock _positionLocks;
        private ExistenceLock _inputLocks;
        /// <summary>
        /// Built with OnSquishChanged as its callback, which rescales the body; Squish and Unsquish
        /// add and remove owners.
        /// </summary>
        private ExistenceLock _squishLocks;
        /// <summary>
        /// Scale captured in Awake; the squished scale is derived from it and restored from it, so
        /// changing localScale elsewhere while squished is undone on unsquish.
        /// </summary>
        private Vector3 _unsquishedScale;
        private PlayerAttackController _attackController;

        public PlayerInputManager Input { get; private set; }
        public PlayerVisualController VisualController { get; private set; }
        public GroundCollisionTracker GroundTracker { get; private set; }
        public CharacterHealth Health { get; private set; }
        public PickupController PickupController { get; private set; }
        public PlayerCompanionManager CompanionManager { get; private set; }
        public AimReticleState ReticleState { get; set; }
        public CapsuleCollider Collider { get; private set; }
        public Motor ActiveMotor { get; private set; }
        public ClimbingPole ActivePole { get; private set; }

        public PlayerControllerState ControllerState { get; private set; }
        public PlayerMoveState MoveState { get; private set; }
        public PlayerActionState ActionState { get; private set; }
        public PlayerJumpType JumpType { get; private set; }
        public float LastJump { get; private set; }
        public bool DoubleJumpUsed { get; private set; }
        public bool TouchingGround { get; private set; }
        public Vector3 LastGroundContactPosition { get; private set; }
        public float LastSpawn { get; private set; }
        public Vector3 LastSpawnPosition { get; private set; }
        public float LowestRecentYVelocity { get; private set; }
        public bool IsDead { get; private set; }
        public bool IsBurrowDiving { get; private set; }
        public bool IsCrouching { get; private set; }
        public int Combo { get; private set; }

        public bool MovementEnabled { get; set; }
        public bool Frozen { get; set; }
        public bool CanGlide { get; set; }
        public bool PerformAlternateAction { get; set; }
        public bool ScanForPerchPoints { get; set; }
        public bool DoBurrowBumpBackFlip { get; set; }

        /// <summary>
        /// Looks the component up on first use and adds one if the object has none, then caches it.
        /// </summary>
        public PlayerAttackController AttackController
        {
            get
            {
                if (_attackController == null)
                {
                    _attackController = GetComponent<PlayerAttackController>();
                    if (_attackController == null)
                        _attackController = gameObject.AddComponent<PlayerAttackController>();
                }
                return _attackController;
            }
        }

        public bool IsBurrowing { get { return ControllerState == PlayerControllerState.Burrowing; } }
        /// <summary>
        /// True for BurrowBumpDuration seconds after BurrowBump sets the end time.
        /// </summary>
        public bool IsBurrowBumping { get { return Time.time < _burrowBumpEnd; } }
        public bool IsSquished { get { return _squishLocks != null && _squishLocks.CheckLocks(); } }
        public bool HasInputLock { get { return _inputLocks != null && _inputLocks.CheckLocks(); } }
        /// <summary>
        /// Prunes destroyed override objects on every read before counting.
        /// </summary>
        public bool UnderExternalControl { get { CleanOverrides(); return _controlOverrides.Count > 0; } }
        /// <summary>
        /// A normal.y above 0.9 means a slope of under about 25.8 degrees.
        /// </summary>
        public bool OnFlatGround { get { return MoveState == PlayerMoveState.Grounded && _groundNormal.y > 0.9f; } }
        public Transform PickedUpObject { get { return PickupController != null ? PickupController.HeldObject : null; } }
        public Vector3 LocalVelocity { get { return transform.InverseTransformDirection(Velocity); } }
        /// <summary>
        /// Falls back to the root position when there is no visual controller or animator.
        /// </summary>
        public Vector3 AnimatorPosition { get { return VisualController != null && VisualController.Animator != null ? VisualController.Animator.transform.position : transform.position; } }

        /// <summary>
        /// The setter goes through SetPosition so the transform and Rigidbody stay in agreement.
        /// </summary>
        public Vector3 Position
        {
            get { return transform.position; }
            set { SetPosition(value); }
        }

        /// <summary>
        /// Reads the body's velocity when it is dynamic, otherwise the working velocity; the setter
        /// always updates the working copy and also the body when it is dynamic.
        /// </summary>
        public Vector3 Velocity
        {
            get { return _body != null && !_body.isKinematic ? _body.velocity : _velocity; }
            set
            {
                _velocity = value;
                if (_body != null && !_body.isKinematic)
                {
                    _body.velocity = value;
                }
            }
        }

        /// <summary>
        /// True when t is the held object or any of its children; false when no controller exists
        /// or nothing is held.
        /// </summary>
        public static bool IsHolding(Transform t)
        {
            var held = Instance != null ? Instance.PickedUpObject : null;
            return held != null && t != null && (t == held || t.IsChildOf(held));
        }

        #region Unity messages
        /// <summary>
        /// Gravity on the body is turned off because UpdateMoving and UpdateBurrowing add gravity
        /// to the working velocity themselves; leaving it on would pull the body down twice.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            if (PrefabReference == null)
            {
                PrefabReference = this;
            }
            MovementEnabled = true;
            ReticleState = new AimReticleState();
            _body = GetComponent<Rigidbody>();
            if (_body != null)
            {
                _body.useGravity = false;
            }
            Collider = GetComponent<CapsuleCollider>();
            if (BodyCollider == null)
            {
                // Prefers the capsule, then any collider on the object, unless one was assigned in
                // the inspector.
                BodyCollider = Collider != null ? (Collider)Collider : GetComponent<Collider>();
            }
            Input = GetComponent<PlayerInputManager>();
            VisualController = GetComponentInChildren<PlayerVisualController>();
            GroundTracker = GetComponent<GroundCollisionTracker>();
            Health = GetComponent<CharacterHealth>();
            PickupController = GetComponent<PickupController>();
            CompanionManager = GetComponentInChildren<PlayerCompanionManager>();
            // Only the squish lock reacts to changes; position and input locks are read by polling
            // CheckLocks.
            _positionLocks = new ExistenceLock(null);
            _inputLocks = new ExistenceLock(null);
            _squishLocks = new ExistenceLock(OnSquishChanged);
            _unsquishedScale = transform.localScale;
            LastSpawnPosition = LastGroundContactPosition = transform.position;
            LastSpawn = Time.time;

            // Handlers are registered on this controller's own Events, so only events sent to the
            // player reach them.
            Events.RegisterEventHandler<DamageInteractionEvent>(OnDamageInteraction);
            Events.RegisterEventHandler<HealthStateChangeEvent>(OnHealthStateChange);
            Events.RegisterEventHandler<KnockbackInteractionEvent>(OnKnockback);
            Events.RegisterEventHandler<StunInteractionEvent>(OnStun);
            Events.RegisterEventHandler<BounceInteractionEvent>(OnBounce);
            Events.RegisterEventHandler<BurrowStateEvent>(OnBurrowStateEvent);
            Events.RegisterEventHandler<ForceDirectionChangeEvent>(OnForceDirectionChange);
            // Lets the aim reticle replace the state object created above so both read the same
            // instance.
            Events.RegisterEventHandler<PlayerAimReticleInitializationEvent>(e => ReticleState = e.ReticleState);
        }

        /// <summary>
        /// Setting Default here also selects the Motor mapped to Default, if any. The checkpoint
        /// warp only happens when the scene was reloaded after a lost life and the checkpoint
        /// belongs to this same scene.
        /// </summary>
        private void Start()
        {
            SetControllerState(PlayerControllerState.Default);
            if (GameHook.Instance != null && GameHook.Instance.LastLoadType == GameHook.LoadType.LifeLost
                && CheckpointManager.HasCheckpoint && CheckpointManager.CheckpointScene == SceneUtility.GetSceneName())
            {
                Warp(CheckpointManager.CheckpointPosition, true);
            }
        }

        private void Update()
        {
            // Cancel is read in Update, where button-down state is seen once per frame; climbing
            // drops the player off the pole.
            if (Input != null && !UnderExternalControl && MovementEnabled && Input.CancelDown && ControllerState == PlayerControllerState.Climbing)
            {
                Input.ConsumeCancelButton();
                LeavePole(Vector3.zero);
            }
            // Outside climbing, cancel uses the held pickup.
            if (Input != null && !UnderExternalControl && MovementEnabled && Input.CancelDown && PickedUpObject != null)
            {
                Input.ConsumeCancelButton();
                PickupController.Use();
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Time.deltaTime read inside FixedUpdate is the fixed step length. Order matters: the
        /// velocity is refreshed from the body before anything reads it, the dead check comes
        /// before the ground cast, and ApplyVelocity runs last.
        /// </summary>
        private void FixedUpdate()
        {
            float dt = Time.deltaTime;
            _previousMoveState = MoveState;
            if (_body != null && !_body.isKinematic)
            {
                _velocity = _body.velocity;
            }
            if (IsDead)
            {
                Velocity = Vector3.zero;
                return;
            }

            // Snapping down to the ground is done only when no Motor runs, leaving motors in
            // charge of their own positioning.
            UpdateGround(ActiveMotor == null);

            if (ActiveMotor != null)
            {
                ActiveMotor.EvaluateInput();
                // A Motor reporting true from ApplyMotor is finished, and the player returns to
                // Default; the controller's own movement is skipped for that step either way.
                if (ActiveMotor.ApplyMotor())
                {
                    SetControllerState(PlayerControllerState.Default);
                }
                return;
            }

            // Frozen or position-locked players still go through ApplyVelocity with zero velocity
            // so a dynamic body is actually stopped.
            if (Frozen || _positionLocks.CheckLocks())
            {
                _velocity = Vector3.zero;
                ApplyVelocity(dt);
                return;
            }

            switch (ControllerState)
            {
                // Climbing returns without ApplyVelocity because UpdateClimbing places the body on
                // the pole directly.
                case PlayerControllerState.Climbing:
                    UpdateClimbing(dt);
                    return;
                case PlayerControllerState.Burrowing:
                    UpdateBurrowing(dt);
                    break;
                default:
                    UpdateMoving(dt);
                    break;
            }
            ApplyVelocity(dt);
        }

        /// <summary>
        /// Colliders belonging to the player's own hierarchy are ignored; other triggers are
        /// recorded once and told they were touched.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (other.transform.IsChildOf(transform))
            {
                return;
            }
            if (!_touchingTriggers.Contains(other))
            {
                _touchingTriggers.Add(other);
            }
            SendTo(other, new PlayerTriggerEvent(this, other, false));
        }

        private void OnTriggerExit(Collider other)
        {
            _touchingTriggers.Remove(other);
        }

        /// <summary>
        /// Uses the first contact's normal, or straight up when there is no contact; HitOther can
        /// kill the player before the generic collision event is sent.
        /// </summary>
        private void OnCollisionEnter(Collision collision)
        {
            if (collision.collider == null || collision.collider.transform.IsChildOf(transform))
            {
                return;
            }
            Vector3 normal = collision.contacts.Length > 0 ? collision.contacts[0].normal : Vector3.up;
            HitOther(collision.collider, PlayerCollisionType.Body, normal, Velocity.normalized);
            SendTo(collision.collider, new CollisionInteractionEvent(this, collision));
        }
        #endregion

        #region Movement
        /// <summary>
        /// Casts down from StepHeight above the feet. When ground is found it updates ground data,
        /// optionally snaps the body down onto the hit point if it is not moving up, and calls Land
        /// on the first grounded step. Climbing leaves MoveState alone in both branches.
        /// </summary>
        private void UpdateGround(bool snap)
        {
            bool wasGrounded = MoveState == PlayerMoveState.Grounded;
            RaycastHit hit = default(RaycastHit);
            // Rising within the window after a jump counts as not touching ground at all.
            bool rising = _velocity.y > 0.01f && Time.time < LastJump + MinTimeAfterJumpBeforeBeingGrounded;
            TouchingGround = !rising && CastSolid(transform.position + Vector3.up * StepHeight, Vector3.down, StepHeight + GroundSkin, out hit);
            if (TouchingGround && ControllerState != PlayerControllerState.Climbing)
            {
                _ground = hit.collider;
                _groundNormal = hit.normal;
                if (snap && _velocity.y <= 0f)
                {
                    SetPosition(new Vector3(transform.position.x, hit.point.y, transform.position.z));
                    _velocity.y = 0f;
                }
                LastGroundContactPosition = hit.point;
                _lastGroundedTime = Time.time;
                MoveState = PlayerMoveState.Grounded;
                if (!wasGrounded)
                {
                    Land();
                }
            }
            else if (ControllerState != PlayerControllerState.Climbing)
            {
                _ground = null;
                _groundNormal = Vector3.up;
                MoveState = PlayerMoveState.InAir;
                // Walking off an edge without jumping marks the jump type as Single.
                if (wasGrounded && JumpType == PlayerJumpType.None)
                {
                    JumpType = PlayerJumpType.Single;
                }
            }

            // Tracks the most negative vertical speed while airborne and keeps it for 0.25 s after
            // landing so landing logic can still read it, then resets it to 0.
            LowestRecentYVelocity = MoveState == PlayerMoveState.InAir ? Mathf.Min(LowestRecentYVelocity, Velocity.y)
                : (Time.time > _lastLandTime + 0.25f ? 0f : LowestRecentYVelocity);
        }

        /// <summary>
        /// Runs once on the transition to grounded: refreshes the double jump, clears the jump type
        /// and combo, ends gliding, and finishes any stomp.
        /// </summary>
        private void Land()
        {
            _lastLandTime = Time.time;
            DoubleJumpUsed = false;
            JumpType = PlayerJumpType.None;
            Combo = 0;
            if (ControllerState == PlayerControllerState.Gliding)
            {
                SetControllerState(PlayerControllerState.Default);
            }
            if (VisualController != null)
            {
                VisualController.Landed();
            }
            if (ActionState == PlayerActionState.Stomping)
            {
                // IsBurrowDiving is read before EndStomp because EndStomp clears it; a stomp
                // started as a burrow dive goes straight into a burrow attempt.
                bool dive = IsBurrowDiving;
                EndStomp();
                if (dive)
                {
                    TryBurrow();
                }
            }
        }

        /// <summary>
        /// Horizontal speed moves toward a target taken from the external override, else from stick
        /// input, else zero; stomping and crouching keep the target at zero. Gravity and the fall
        /// cap apply after that, and button handling only runs when the player has input.
        /// </summary>
        private void UpdateMoving(float dt)
        {
            bool grounded = MoveState == PlayerMoveState.Grounded;
            bool hasInput = Input != null && !UnderExternalControl && MovementEnabled;
            Vector3 target = Vector3.zero;
            if (UnderExternalControl)
            {
                target = _externalTargetXZ;
            }
            else if (hasInput && ActionState != PlayerActionState.Stomping && !IsCrouching)
            {
                target = Input.WorldSpaceInput * WalkSpeed;
            }

            // On ground, acceleration is scaled by surface friction, so Acceleration 40 on a
            // surface with friction 0.5 gives 20, or 0.4 units per second of change per 0.02 s
            // step.
            float accel = grounded ? Acceleration * GroundFriction() : AirAcceleration;
            Vector3 xz = Vector3.MoveTowards(new Vector3(_velocity.x, 0f, _velocity.z), new Vector3(target.x, 0f, target.z), accel * dt);
            // A SurfaceModifier on the ground carries the player by its DeltaPerSecond, rotated
            // into the ground object's orientation, by moving the position rather than the
            // velocity.
            if (grounded && _ground != null)
            {
                var modifier = _ground.GetComponent<SurfaceModifier>();
                if (modifier != null)
                {
                    SetPosition(transform.position + _ground.transform.rotation * modifier.DeltaPerSecond * dt);
                }
            }
            _velocity.x = xz.x;
            _velocity.z = xz.z;
            FaceDirection(target, dt);

            // Gravity is added and then clamped to the cap for the current mode, so a glide holds
            // the fall at 2 units per second.
            if (!grounded)
            {
                float maxFall = ControllerState == PlayerControllerState.Gliding ? GlideFallSpeed : (ActionState == PlayerActionState.Stomping ? StompSpeed : MaxFallSpeed);
                _velocity.y = Mathf.Max(_velocity.y + UnityEngine.Physics.gravity.y * dt, -maxFall);
            }

            if (!hasInput)
            {
                return;
            }

            if (IsCrouching && !Input.BurrowPressed)
            {
                StopCrouching();
            }

            // A ground or coyote jump uses JumpHeight; otherwise one double jump is allowed while
            // no action is running. DoubleJumpUsed is set even if TryJump is then cancelled.
            if (Input.JumpDown)
            {
                if (grounded || Time.time < _lastGroundedTime + CoyoteTime)
                {
                    TryJump(PlayerJumpType.Normal, JumpHeight);
                }
                else if (!DoubleJumpUsed && ActionState == PlayerActionState.None)
                {
                    DoubleJumpUsed = true;
                    TryJump(PlayerJumpType.Normal, DoubleJumpHeight);
                }
            }

            // The action button throws a held object; with nothing held it tries to pick something
            // up and tail-swipes only if nothing was picked up.
            if (Input.ActionButtonDown)
            {
                Input.ConsumeActionButton();
                if (PickedUpObject != null)
                {
                    PickupController.Throw(transform.forward);
                }
                else if (PickupController == null || !PickupController.TryPickupNearby())
                {
                    TailSwipe(transform.forward);
                }
            }

            // The burrow button drops a held object first; otherwise it burrows on the ground or
            // starts a diving stomp in the air.
            if (Input.BurrowDown)
            {
                Input.ConsumeBurrowButton();
                if (PickedUpObject != null)
                {
                    TryDropPickup(false, false);
                }
                else if (grounded)
                {
                    TryBurrow();
                }
                else if (ActionState == PlayerActionState.None)
                {
                    BeginStomp(true);
                }
            }

            // Gliding needs CanGlide, the player to be airborne and falling, and jump held;
            // letting go or landing returns to Default.
            bool glide = CanGlide && !grounded && _velocity.y < 0f && Input.JumpPressed;
            if (glide != (ControllerState == PlayerControllerState.Gliding))
            {
                SetControllerState(glide ? PlayerControllerState.Gliding : PlayerControllerState.Default);
            }
        }

        /// <summary>
        /// Keeps the player pinned to the pole at _poleParam, moves it with vertical stick input,
        /// and leaves the pole on jump, on burrow, or when the pole becomes invalid.
        /// </summary>
        private void UpdateClimbing(float dt)
        {
            if (ActivePole == null || !ActivePole.CheckIsValid())
            {
                LeavePole(Vector3.zero);
                return;
            }
            Vector3 start = ActivePole.StartAnchor.position;
            Vector3 end = ActivePole.EndAnchor.position;
            // Floors the length so a point-like pole does not divide by zero.
            float length = Mathf.Max((end - start).magnitude, 0.01f);
            if (Input != null && !UnderExternalControl && MovementEnabled)
            {
                // Converts climb speed into a change of the 0–1 parameter: speed 3, step 0.02 and
                // a 6-unit pole give 0.01 per step at full input. The sign flips for poles whose
                // end is lower than their start, so pushing up always moves the player upward.
                float climb = Input.RawInput.y * ClimbSpeed * dt / length;
                _poleParam = Mathf.Clamp01(_poleParam + (end.y >= start.y ? climb : -climb));
                if (Input.JumpDown)
                {
                    Vector3 poleVelocity;
                    ActivePole.GetJumpVelocity(out poleVelocity);
                    Input.ConsumeJumpButton();
                    // The jump off the pole combines the normal jump speed, the pole's own jump
                    // velocity and the stick direction at walking speed.
                    LeavePole(Vector3.up * JumpSpeed(JumpHeight) + poleVelocity + Input.WorldSpaceInput * WalkSpeed);
                    return;
                }
                if (Input.BurrowDown)
                {
                    Input.ConsumeBurrowButton();
                    LeavePole(Vector3.zero);
                    return;
                }
            }
            // Velocity is zeroed, including on a dynamic body, so physics does not drift the
            // player off the position set from the pole.
            _velocity = Vector3.zero;
            SetPosition(Vector3.Lerp(start, end, _poleParam));
            if (_body != null && !_body.isKinematic)
            {
                _body.velocity = Vector3.zero;
            }
            // Counts as grounded while climbing; UpdateGround leaves MoveState alone in this
            // state, so this value holds.
            MoveState = PlayerMoveState.Grounded;
            if (!ActivePole.DoesOverrideGroundPosition)
            {
                LastGroundContactPosition = transform.position;
            }
        }

        /// <summary>
        /// The burrow target comes first from a set destination, then from stick input, then from
        /// an external override. The body follows it with the normal acceleration, and a wall
        /// straight ahead causes a bump.
        /// </summary>
        private void UpdateBurrowing(float dt)
        {
            bool hasInput = Input != null && !UnderExternalControl && MovementEnabled;
            float speed = BurrowSpeed + (Time.time < _burrowSpeedModifierEnd ? _burrowSpeedModifier : 0f);
            Vector3 target = Vector3.zero;
            if (_burrowDestination != null && _burrowDestination.Destination != null)
            {
                Vector3 toDestination = _burrowDestination.Destination.position - transform.position;
                toDestination.y = 0f;
                // Within half a unit of the destination, measured on the ground plane, it counts
                // as reached and the target stays zero.
                if (toDestination.magnitude < 0.5f)
                {
                    ReachBurrowDestination();
                }
                else
                {
                    target = toDestination.normalized * speed;
                }
            }
            else if (hasInput)
            {
                target = Input.WorldSpaceInput * speed;
            }
            else if (UnderExternalControl)
            {
                target = _externalTargetXZ;
            }

            Vector3 xz = Vector3.MoveTowards(new Vector3(_velocity.x, 0f, _velocity.z), target, Acceleration * dt);
            // Vertical speed is held at zero on the ground and gets gravity otherwise.
            _velocity = new Vector3(xz.x, MoveState == PlayerMoveState.Grounded ? 0f : _velocity.y + UnityEngine.Physics.gravity.y * dt, xz.z);
            FaceDirection(target, dt);

            RaycastHit hit;
            // Looks ahead by the radius, the skin and this step's travel; anything solid there
            // ends the burrow with a bump instead of moving.
            if (xz.sqrMagnitude > 0.01f && CastSolid(transform.position + Vector3.up * StepHeight, xz.normalized, Radius + GroundSkin + xz.magnitude * dt, out hit))
            {
                BurrowBump(hit);
                return;
            }

            // Burrow or jump leaves the burrow; a jump also tells the touching triggers the player
            // came out facing forward.
            if (hasInput && (Input.BurrowDown || Input.JumpDown))
            {
                bool jump = Input.JumpDown;
                Input.ConsumeBurrowButton();
                Input.ConsumeJumpButton();
                EndBurrow();
                if (jump)
                {
                    SendToTouching(new ExitBurrowInteractionEvent(this, transform.forward, 0f));
                    TryJump(PlayerJumpType.Normal, JumpHeight);
                }
            }
        }

        /// <summary>
        /// Stops horizontal motion into steep walls, stops upward motion under ceilings, then hands
        /// the velocity to the body or moves the transform.
        /// </summary>
        private void ApplyVelocity(float dt)
        {
            RaycastHit hit;
            Vector3 xz = new Vector3(_velocity.x, 0f, _velocity.z);
            // Hits with normal.y of 0.7 or more, slopes under about 45.6 degrees, are walkable and
            // do not block.
            if (xz.sqrMagnitude > 0.0001f && CastSolid(transform.position + Vector3.up * StepHeight, xz.normalized, Radius + xz.magnitude * dt, out hit) && hit.normal.y < 0.7f)
            {
                // The inward part is the horizontal velocity projected on the wall normal; only
                // the fraction that would overshoot is removed. At 7 units per second and a 0.02 s
                // step the travel is 0.14; a 0.07 gap removes half the inward component.
                Vector3 into = Vector3.Project(xz, new Vector3(hit.normal.x, 0f, hit.normal.z).normalized);
                if (Vector3.Dot(into, hit.normal) < 0f)
                {
                    // The body still closes the gap and comes to rest against the wall, touching it.
                    _velocity -= into * (1f - Mathf.Clamp01((hit.distance - Radius) / (xz.magnitude * dt)));
                }
            }
            // Casts up from the collider centre by its half height plus this step's rise; hitting
            // something cancels upward speed and tells the object it was bonked.
            if (_velocity.y > 0f && BodyCollider != null && CastSolid(BodyCollider.bounds.center, Vector3.up, BodyCollider.bounds.extents.y + _velocity.y * dt, out hit))
            {
                _velocity.y = 0f;
                SendTo(hit.collider, new PlayerBonkEvent(this));
            }
            if (_body != null && !_body.isKinematic)
            {
                _body.useGravity = false;
                _body.velocity = _velocity;
            }
            else
            {
                SetPosition(transform.position + _velocity * dt);
            }
        }

        /// <summary>
        /// Very small directions are ignored so the facing does not jitter when input is near zero,
        /// and a frozen player never turns.
        /// </summary>
        private void FaceDirection(Vector3 direction, float dt)
        {
            direction.y = 0f;
            if (direction.sqrMagnitude > 0.01f && !Frozen)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(direction), TurnSpeed * dt);
            }
        }

        /// <summary>
        /// Uses the tracked surface's friction, floored at 0.05 so acceleration never drops to
        /// nothing, and 1 when there is no surface data.
        /// </summary>
        private float GroundFriction()
        {
            var settings = GroundTracker != null && GroundTracker.HasContact ? GroundTracker.SurfaceInfo : null;
            return settings != null ? Mathf.Max(settings.Friction, 0.05f) : 1f;
        }

        /// <summary>
        /// World-space radius from the capsule, else from a CharacterController, else 0.5, scaled
        /// by the x of the lossy scale.
        /// </summary>
        private float Radius
        {
            get { return Collider != null ? Collider.radius * transform.lossyScale.x : BodyCollider is CharacterController character ? character.radius * transform.lossyScale.x : 0.5f; }
        }

        /// <summary>
        /// Negative heights are clamped to 0, which gives a speed of 0.
        /// </summary>
        private float JumpSpeed(float height)
        {
            return Mathf.Sqrt(2f * -UnityEngine.Physics.gravity.y * Mathf.Max(height, 0f));
        }

        /// <summary>
        /// Moves both the transform and the Rigidbody so the physics body does not pull the
        /// transform back.
        /// </summary>
        private void SetPosition(Vector3 position)
        {
            transform.position = position;
            if (_body != null)
            {
                _body.position = position;
            }
        }

        /// <summary>
        /// Returns the nearest solid hit that is not part of the player. RaycastAll returns hits in
        /// no set order, so the loop keeps the smallest distance itself.
        /// </summary>
        private bool CastSolid(Vector3 origin, Vector3 direction, float distance, out RaycastHit best)
        {
            best = default(RaycastHit);
            bool found = false;
            var hits = UnityEngine.Physics.RaycastAll(origin, direction, distance, ~0, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < hits.Length; i++)
            {
                var c = hits[i].collider;
                if (c == null || c.isTrigger || c.transform.IsChildOf(transform) || (found && hits[i].distance >= best.distance))
                {
                    continue;
                }
                best = hits[i];
                found = true;
            }
            return found;
        }

        /// <summary>
        /// Replaces only the horizontal velocity and keeps the current vertical speed.
        /// </summary>
        public void SetXZVelocity(Vector3 velocity)
        {
            _velocity.x = velocity.x;
            _velocity.z = velocity.z;
            Velocity = _velocity;
        }

        /// <summary>
        /// Only takes effect while an override controls the player; the y part is discarded.
        /// </summary>
        public void SetTargetXZVelocity(Vector3 velocity)
        {
            _externalTargetXZ = new Vector3(velocity.x, 0f, velocity.z);
        }

        public void ClearVelocity()
        {
            _externalTargetXZ = Vector3.zero;
            Velocity = Vector3.zero;
        }

        /// <summary>
        /// Snapping casts from one unit above the position down three units, so it finds ground up
        /// to two units below the point.
        /// </summary>
        public void MovePosition(Vector3 position, bool snapToGround)
        {
            RaycastHit hit;
            if (snapToGround && CastSolid(position + Vector3.up, Vector3.down, 3f, out hit))
            {
                position = hit.point;
            }
            SetPosition(position);
        }

        /// <summary>
        /// Resets velocity and the last ground contact, then announces the warp on the player's own
        /// Events and globally when a global node exists.
        /// </summary>
        public void Warp(Vector3 position, bool warpCamera = true)
        {
            SetPosition(position);
            ClearVelocity();
            LastGroundContactPosition = position;
            var warp = new PlayerWarpEvent(this, warpCamera);
            Events.SendEvent(warp);
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.SendEvent(warp);
            }
        }

        /// <summary>
        /// Takes only the target's yaw, keeping the player upright.
        /// </summary>
        public void Warp(Transform target, bool warpCamera = true)
        {
            transform.rotation = Quaternion.Euler(0f, target.eulerAngles.y, 0f);
            Warp(target.position, warpCamera);
        }

        public void OverrideLastGroundContactPosition(Vector3 position)
        {
            LastGroundContactPosition = position;
        }

        public Vector3 GetControllerPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// Predicts where the body centre will be after deltaTime at the current velocity.
        /// </summary>
        public Vector3 GetBestTargetingPosition(float deltaTime = 0f)
        {
            Vector3 center = BodyCollider != null ? BodyCollider.bounds.center : transform.position + Vector3.up;
            return center + Velocity * deltaTime;
        }

        /// <summary>
        /// Offsets the predicted point in a spiral around it: index 0 is 0.5 units forward, index 1
        /// is turned 137.5 degrees and 0.75 out, and so on.
        /// </summary>
        public Vector3 GetTargetingPositionWithVariance(float deltaTime, int index)
        {
            float angle = index * 137.5f;
            float radius = 0.5f + 0.25f * index;
            return GetBestTargetingPosition(deltaTime) + Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward * radius;
        }

        public bool IsOrWasInMoveState(PlayerMoveState state)
        {
            return MoveState == state || _previousMoveState == state;
        }
        #endregion

        #region State, jumps and actions
        /// <summary>
        /// Leaving burrowing sets the new state before announcing the end, so handlers already see
        /// IsBurrowing false. Leaving climbing puts the pole on cooldown. The Motor is then
        /// swapped, disabling the old one before enabling the new one, with no calls when the
        /// mapped Motor stays the same.
        /// </summary>
        private void SetControllerState(PlayerControllerState state)
        {
            if (ControllerState == PlayerControllerState.Burrowing && state != PlayerControllerState.Burrowing)
            {
                ControllerState = state;
                _burrowDestination = null;
                if (VisualController != null)
                {
                    VisualController.SetAnimBool("Burrowing", false);
                }
                Events.SendEvent(new BurrowStateEvent(this, BurrowStateEvent.BurrowStateEventType.BurrowSuccessfullyEnded));
            }
            if (ControllerState == PlayerControllerState.Climbing && state != PlayerControllerState.Climbing && ActivePole != null)
            {
                ActivePole.GoOnCooldown();
                ActivePole = null;
            }
            ControllerState = state;

            Motor motor = null;
            for (int i = 0; i < StateMotors.Count; i++)
            {
                if (StateMotors[i] != null && StateMotors[i].State == state && StateMotors[i].Motor != null)
                {
                    motor = StateMotors[i].Motor;
                }
            }
            if (motor != ActiveMotor)
            {
                if (ActiveMotor != null)
                {
                    ActiveMotor.OnMotorDisabled();
                }
                ActiveMotor = motor;
                if (ActiveMotor != null)
                {
                    ActiveMotor.OnMotorEnabled();
                }
            }
        }

        /// <summary>
        /// No event is sent when the state does not change; the new state is stored before sending
        /// so handlers read it.
        /// </summary>
        private void SetActionState(PlayerActionState state)
        {
            if (ActionState == state)
            {
                return;
            }
            var change = new PlayerControllerActionStateChangeEvent(this, state);
            ActionState = state;
            Events.SendEvent(change);
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.SendEvent(change);
            }
        }

        /// <summary>
        /// Clears any stomp or dive and sets state and jump type directly, without sending a jump
        /// attempt.
        /// </summary>
        public void ForceStateAndJumpType(PlayerControllerState state, PlayerJumpType jumpType)
        {
            IsBurrowDiving = false;
            SetActionState(PlayerActionState.None);
            SetControllerState(state);
            JumpType = jumpType;
        }

        /// <summary>
        /// Sends the attempt to the player's own Events, the ground and the touching triggers, and
        /// the nearby event to other colliders in range. Each collider receives only one of the two
        /// events. The jump button is consumed even when the jump is cancelled; horizontal speed is
        /// kept in the launch.
        /// </summary>
        private bool TryJump(PlayerJumpType jumpType, float height)
        {
            var attempt = new PlayerControllerAttemptingJumpEvent(this, jumpType);
            var nearby = new NearbyPlayerControllerAttemptingJumpEvent(this);
            Events.SendEvent(attempt);
            SendTo(_ground, attempt);
            SendToTouching(attempt);
            var colliders = UnityEngine.Physics.OverlapSphere(transform.position, NearbyRadius);
            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i] != _ground && !_touchingTriggers.Contains(colliders[i]) && !colliders[i].transform.IsChildOf(transform))
                {
                    SendTo(colliders[i], nearby);
                }
            }
            if (Input != null)
            {
                Input.ConsumeJumpButton();
                Input.ResetInputOnJump();
            }
            if (attempt.IsCancelled || nearby.IsCancelled)
            {
                return false;
            }
            Jump(Vector3.up * JumpSpeed(height) + new Vector3(_velocity.x, 0f, _velocity.z), jumpType);
            return true;
        }

        /// <summary>
        /// Burrowing and gliding end on any jump. Setting MoveState to InAir together with LastJump
        /// keeps UpdateGround from grounding the player right after launch.
        /// </summary>
        private void Jump(Vector3 velocity, PlayerJumpType jumpType)
        {
            if (ControllerState == PlayerControllerState.Burrowing || ControllerState == PlayerControllerState.Gliding)
            {
                SetControllerState(PlayerControllerState.Default);
            }
            _velocity = velocity;
            Velocity = velocity;
            JumpType = jumpType;
            LastJump = Time.time;
            MoveState = PlayerMoveState.InAir;
            if (VisualController != null)
            {
                VisualController.SetAnimTrigger("Jump");
            }
        }

        /// <summary>
        /// The whole launch speed of a normal jump goes along the given direction, so a sideways
        /// direction gives no upward speed.
        /// </summary>
        public void ForceJump(Vector3 direction)
        {
            ForceJumpWithVelocity(direction.normalized * JumpSpeed(JumpHeight), PlayerJumpType.ForcedJump);
        }

        /// <summary>
        /// Replaces horizontal speed, refreshes the double jump and sends no attempt event, so
        /// nothing can cancel it.
        /// </summary>
        public void ForceJumpWithVelocity(Vector3 velocity, PlayerJumpType jumpType)
        {
            JumpWithVelocity(velocity, jumpType, true, true, false);
        }

        /// <summary>
        /// Optionally lets receivers of the player's own Events cancel the jump, then leaves any
        /// pole and ends any stomp before launching; without overrideHorizontalVelocity the current
        /// horizontal speed is added to the given velocity.
        /// </summary>
        public void JumpWithVelocity(Vector3 velocity, PlayerJumpType jumpType, bool overrideHorizontalVelocity, bool refreshDoubleJump, bool sendAttemptEvent)
        {
            if (sendAttemptEvent)
            {
                var attempt = new PlayerControllerAttemptingJumpEvent(this, jumpType);
                Events.SendEvent(attempt);
                if (attempt.IsCancelled)
                {
                    return;
                }
            }
            if (ActivePole != null)
            {
                LeavePole(velocity);
            }
            IsBurrowDiving = false;
            SetActionState(PlayerActionState.None);
            if (!overrideHorizontalVelocity)
            {
                velocity += new Vector3(_velocity.x, 0f, _velocity.z);
            }
            if (refreshDoubleJump)
            {
                DoubleJumpUsed = false;
            }
            Jump(velocity, jumpType);
        }

        /// <summary>
        /// Keeps the current horizontal speed and replaces the vertical speed with a full jump.
        /// </summary>
        public void BounceOffCreature()
        {
            ForceJumpWithVelocity(new Vector3(_velocity.x, JumpSpeed(JumpHeight), _velocity.z), PlayerJumpType.PlatformBounce);
        }

        /// <summary>
        /// Pushes away from the source on the ground plane, or backwards when standing exactly
        /// above or on it, with a one-unit hop.
        /// </summary>
        public void RepelFrom(Transform source)
        {
            Vector3 away = transform.position - source.position;
            away.y = 0f;
            ForceJumpWithVelocity((away.sqrMagnitude > 0.001f ? away.normalized : -transform.forward) * WalkSpeed + Vector3.up * JumpSpeed(1f), PlayerJumpType.Knockback);
        }

        /// <summary>
        /// Drops straight down at StompSpeed; UpdateMoving keeps the horizontal target at zero
        /// while stomping.
        /// </summary>
        private void BeginStomp(bool burrowDive)
        {
            IsBurrowDiving = burrowDive;
            _velocity = new Vector3(0f, -StompSpeed, 0f);
            SetActionState(PlayerActionState.Stomping);
            if (VisualController != null)
            {
                VisualController.SetAnimTrigger("Stomp");
            }
        }

        /// <summary>
        /// Does nothing unless stomping. The ground only receives stomp events and nearby objects
        /// only get knocked back when the stomp ends on solid ground.
        /// </summary>
        public void EndStomp()
        {
            if (ActionState != PlayerActionState.Stomping)
            {
                return;
            }
            IsBurrowDiving = false;
            SetActionState(PlayerActionState.None);
            if (_ground != null && MoveState == PlayerMoveState.Grounded)
            {
                SendTo(_ground, new StompInteractionEvent(this));
                SendTo(_ground, new PlayerStompEvent(this, false));
                var near = UnityEngine.Physics.OverlapSphere(transform.position, StompKnockBackRadius);
                for (int i = 0; i < near.Length; i++)
                {
                    // Each collider in the sphere is checked, so an object with several colliders
                    // can be knocked back more than once.
                    var knockBack = near[i].GetComponentInParent<KnockBackOnStomp>();
                    if (knockBack != null)
                    {
                        knockBack.DoKnockBack(transform.position, StompKnockBackForce, StompKnockBackRadius);
                    }
                }
            }
        }

        /// <summary>
        /// Half the platform bounce height along the given direction: 4 gives a height of 2, about
        /// 6.26 units per second.
        /// </summary>
        public void EndBurrowDive(Vector3 bounce)
        {
            IsBurrowDiving = false;
            SetActionState(PlayerActionState.None);
            ForceJumpWithVelocity(bounce.normalized * JumpSpeed(PlatformBounceHeight * 0.5f), PlayerJumpType.PlatformBounce);
        }

        /// <summary>
        /// Ignored while another action runs or while burrowing; the action state clears after the
        /// attack's swipe duration.
        /// </summary>
        public void TailSwipe(Vector3 direction)
        {
            if (ActionState != PlayerActionState.None || IsBurrowing)
            {
                return;
            }
            if (direction.sqrMagnitude < 0.001f)
            {
                direction = transform.forward;
            }
            SetActionState(PlayerActionState.TailSwiping);
            if (VisualController != null)
            {
                VisualController.SetAnimTrigger("TailSwipe");
            }
            AttackController.Swipe(direction);
            StartCoroutine(EndActionAfter(PlayerActionState.TailSwiping, AttackController.TailSwipeDuration));
        }

        /// <summary>
        /// Clears the state only if it is still the one started, so a newer action is not cut
        /// short.
        /// </summary>
        private IEnumerator EndActionAfter(PlayerActionState state, float delay)
        {
            yield return new WaitForSeconds(delay);
            if (ActionState == state)
            {
                SetActionState(PlayerActionState.None);
            }
        }

        /// <summary>
        /// Counter cleared each time Land runs.
        /// </summary>
        public void ComboSingle()
        {
            Combo++;
        }

        public void StopCrouching()
        {
            IsCrouching = false;
            if (VisualController != null)
            {
                VisualController.SetAnimBool("Crouch", false);
            }
        }

        public void DoEmotion(PlayerVisualController.Emotion emotion)
        {
            if (VisualController != null)
            {
                VisualController.DoEmotion(emotion);
            }
        }

        /// <summary>
        /// Dead, squished or climbing players cannot squish enemies.
        /// </summary>
        public bool CanSquishEnemies()
        {
            return !IsDead && !IsSquished && ControllerState != PlayerControllerState.Climbing;
        }

        /// <summary>
        /// Returns false when nothing is held; dropping at the feet first places the object just in
        /// front of the body.
        /// </summary>
        public bool TryDropPickup(bool delayNextPickup, bool dropAtFeet)
        {
            if (PickupController == null || PickedUpObject == null)
            {
                return false;
            }
            if (dropAtFeet)
            {
                PickedUpObject.position = transform.position + transform.forward * (Radius + 0.5f);
            }
            if (delayNextPickup)
            {
                PickupController.DropAndDelayNextPickupTime();
            }
            else
            {
                PickupController.Drop();
            }
            return true;
        }
        #endregion

        #region Poles
        /// <summary>
        /// Kept without duplicates; null poles are ignored.
        /// </summary>
        public void AddNearbyPole(ClimbingPole pole)
        {
            if (pole != null && !_nearbyPoles.Contains(pole))
            {
                _nearbyPoles.Add(pole);
            }
        }

        public void RemoveNearbyPole(ClimbingPole pole)
        {
            _nearbyPoles.Remove(pole);
        }

        /// <summary>
        /// Projects the player onto the pole to start where they grabbed it: a vertical pole from y
        /// 0 to 4 with the player at y 1 gives 1·4/16 = 0.25. Point poles start at 0, and the
        /// double jump is refreshed.
        /// </summary>
        public void EnterClimbingPole(ClimbingPole pole)
        {
            if (pole == null || !pole.CheckIsValid() || IsDead)
            {
                return;
            }
            AddNearbyPole(pole);
            IsBurrowDiving = false;
            SetActionState(PlayerActionState.None);
            SetControllerState(PlayerControllerState.Climbing);
            ActivePole = pole;
            Vector3 start = pole.StartAnchor.position;
            Vector3 axis = pole.EndAnchor.position - start;
            _poleParam = pole.IsPoint() ? 0f : Mathf.Clamp01(Vector3.Dot(transform.position - start, axis) / axis.sqrMagnitude);
            DoubleJumpUsed = false;
            JumpType = PlayerJumpType.None;
            ClearVelocity();
        }

        /// <summary>
        /// Any nonzero velocity becomes a normal jump; zero just lets the player fall.
        /// </summary>
        private void LeavePole(Vector3 velocity)
        {
            SetControllerState(PlayerControllerState.Default);
            MoveState = PlayerMoveState.InAir;
            if (velocity != Vector3.zero)
            {
                Jump(velocity, PlayerJumpType.Normal);
            }
        }
        #endregion

        #region Burrowing
        /// <summary>
        /// When cancelled, the player crouches instead for as long as the burrow button stays held.
        /// </summary>
        private void TryBurrow()
        {
            var attempt = new PlayerControllerAttemptingBurrowEvent(this);
            Events.SendEvent(attempt);
            SendTo(_ground, attempt);
            SendToTouching(attempt);
            if (attempt.IsCancelled)
            {
                IsCrouching = Input != null && Input.BurrowPressed;
                return;
            }
            BeginBurrow();
        }

        /// <summary>
        /// Ignored when already burrowing or dead; announces success on the player's own Events.
        /// </summary>
        private void BeginBurrow()
        {
            if (IsBurrowing || IsDead)
            {
                return;
            }
            SetControllerState(PlayerControllerState.Burrowing);
            if (VisualController != null)
            {
                VisualController.SetAnimBool("Burrowing", true);
            }
            Events.SendEvent(new BurrowStateEvent(this, BurrowStateEvent.BurrowStateEventType.BurrowSuccessfullyBegan));
        }

        /// <summary>
        /// Ignored unless burrowing; SetControllerState sends the end notice.
        /// </summary>
        private void EndBurrow()
        {
            if (!IsBurrowing)
            {
                return;
            }
            if (VisualController != null)
            {
                VisualController.SetAnimBool("Burrowing", false);
            }
            SetControllerState(PlayerControllerState.Default);
        }

        /// <summary>
        /// Tells the hit object about the bump, starts the bump timer, ends the burrow and hops
        /// back from the wall at half walking speed.
        /// </summary>
        private void BurrowBump(RaycastHit hit)
        {
            var bump = new Gameplay.Interactions.BurrowStateEvent(this, BurrowStateEvent.BurrowStateEventType.Bump, hit.point);
            var events = hit.collider.FindLocalEvents();
            if (events != null)
            {
                events.Events.SendExplicitEvent<BurrowStateEvent>(bump);
                events.Events.SendEvent(bump);
            }
            _burrowBumpEnd = Time.time + BurrowBumpDuration;
            EndBurrow();
            Vector3 back = hit.normal;
            back.y = 0f;
            Jump(back.normalized * WalkSpeed * 0.5f + Vector3.up * JumpSpeed(1f), PlayerJumpType.Knockback);
            if (DoBurrowBumpBackFlip && VisualController != null)
            {
                VisualController.SetAnimTrigger("BurrowBumpBackFlip");
            }
        }

        /// <summary>
        /// The destination is cleared before firing the exit trigger so handlers can set a new one.
        /// </summary>
        private void ReachBurrowDestination()
        {
            var destination = _burrowDestination;
            _burrowDestination = null;
            if (!string.IsNullOrEmpty(destination.ExitTrigger))
            {
                SharedTrigger.Send(destination.ExitTrigger, gameObject);
            }
            if (destination.EndBurrowOnCompletion)
            {
                EndBurrow();
            }
        }

        /// <summary>
        /// Only handled event types are accepted. Toggle only starts a burrow from a burrow mound,
        /// and a destination is kept only while already burrowing. The began and ended notices this
        /// controller sends on its own Events fall to the default case and are not accepted.
        /// </summary>
        private void OnBurrowStateEvent(BurrowStateEvent e)
        {
            switch (e.StateEventType)
            {
                case BurrowStateEvent.BurrowStateEventType.BeginBurrow:
                    BeginBurrow();
                    break;
                case BurrowStateEvent.BurrowStateEventType.EndBurrow:
                    EndBurrow();
                    break;
                case BurrowStateEvent.BurrowStateEventType.Toggle:
                    if (IsBurrowing)
                    {
                        EndBurrow();
                    }
                    else if (e.IsBurrowMound)
                    {
                        BeginBurrow();
                    }
                    break;
                case BurrowStateEvent.BurrowStateEventType.ModifySpeed:
                    _burrowSpeedModifier = e.SpeedModifier;
                    _burrowSpeedModifierEnd = Time.time + e.SpeedModifierDuration;
                    break;
                case BurrowStateEvent.BurrowStateEventType.SetDestination:
                    if (IsBurrowing)
                    {
                        _burrowDestination = e;
                    }
                    break;
                default:
                    return;
            }
            e.Accept();
        }
        #endregion

        #region Control, locks and squish
        /// <summary>
        /// Removes overrides whose objects were destroyed.
        /// </summary>
        private void CleanOverrides()
        {
            _controlOverrides.RemoveAll(o => o == null);
        }

        /// <summary>
        /// Each object is added once; a new override starts from a zero target velocity.
        /// </summary>
        public void AddControlOverride(UnityEngine.Object controller)
        {
            if (controller != null && !_controlOverrides.Contains(controller))
            {
                _controlOverrides.Add(controller);
                _externalTargetXZ = Vector3.zero;
            }
        }

        public void RemoveControlOverride(UnityEngine.Object controller)
        {
            _controlOverrides.Remove(controller);
        }

        public bool IsControlledBy(UnityEngine.Object controller)
        {
            return controller != null && _controlOverrides.Contains(controller);
        }

        /// <summary>
        /// Clears velocity when adding so the player stops at once rather than on the next step.
        /// </summary>
        public void AddPositionLock(UnityEngine.Object owner)
        {
            _positionLocks.AddLock(owner);
            ClearVelocity();
        }

        public void RemovePositionLock(UnityEngine.Object owner)
        {
            _positionLocks.RemoveLock(owner);
        }

        public void AddInputLock(UnityEngine.Object owner)
        {
            _inputLocks.AddLock(owner);
        }

        public void RemoveInputLock(UnityEngine.Object owner)
        {
            _inputLocks.RemoveLock(owner);
        }

        /// <summary>
        /// Returns true only for the first squisher; a null or repeated source returns false. The
        /// source also becomes a position lock, so the player cannot move while squished.
        /// </summary>
        public bool Squish(Component source)
        {
            if (source == null || _squishLocks.HasLock(source))
            {
                return false;
            }
            bool first = !_squishLocks.IsLocked;
            _squishLocks.AddLock(source);
            AddPositionLock(source);
            return first;
        }

        /// <summary>
        /// Removes both locks the matching Squish added.
        /// </summary>
        public void Unsquish(Component source)
        {
            RemovePositionLock(source);
            _squishLocks.RemoveLock(source);
        }

        /// <summary>
        /// Squished scale is 1.2 wide, 0.3 tall and 1.2 deep relative to the normal scale, so a
        /// unit-scale player becomes 0.3 units tall.
        /// </summary>
        private void OnSquishChanged(bool squished)
        {
            transform.localScale = squished ? Vector3.Scale(_unsquishedScale, new Vector3(1.2f, 0.3f, 1.2f)) : _unsquishedScale;
            if (VisualController != null)
            {
                VisualController.SetAnimBool("Squished", squished);
            }
        }
        #endregion

        #region Touching others
        public bool SendEvent(object eventObject)
        {
            return Events.SendEvent(eventObject);
        }

        /// <summary>
        /// Returns false for a null target or one without local events; otherwise returns whatever
        /// the send returns.
        /// </summary>
        private static bool SendTo(Component target, object eventObject)
        {
            if (target == null)
            {
                return false;
            }
            var events = target.FindLocalEvents();
            return events != null && events.Events.SendEvent(eventObject);
        }

        /// <summary>
        /// Drops destroyed or disabled triggers first, so only live triggers receive the event.
        /// </summary>
        private void SendToTouching(object eventObject)
        {
            _touchingTriggers.RemoveAll(c => c == null || !c.enabled);
            for (int i = 0; i < _touchingTriggers.Count; i++)
            {
                SendTo(_touchingTriggers[i], eventObject);
            }
        }

        /// <summary>
        /// Receivers can mark the collision lethal; only body collisions then kill the player.
        /// </summary>
        private void HitOther(Collider other, PlayerCollisionType type, Vector3 normal, Vector3 moveDirection)
        {
            var hit = new PlayerCollisionEvent(this, other, type, normal, moveDirection);
            SendTo(other, hit);
            if (hit.IsLethal && type == PlayerCollisionType.Body)
            {
                Kill(DamageType.Body, DeathType.Damage);
            }
        }

        /// <summary>
        /// Always sends a trigger event; when isFromSweet is set it also sends a body collision
        /// using up as the normal if none is given, and dies if a receiver marks it lethal.
        /// </summary>
        public void TriggerOther(Transform other, Collider otherCollider, Vector3 hitPoint = default(Vector3), bool isFromSweet = false, Vector3 hitNormal = default(Vector3))
        {
            if (other == null)
            {
                return;
            }
            var events = other.FindLocalEvents();
            if (events != null)
            {
                events.Events.SendEvent(new PlayerTriggerEvent(this, otherCollider, false));
            }
            if (isFromSweet)
            {
                var hit = new PlayerCollisionEvent(this, otherCollider, PlayerCollisionType.Body, hitNormal == Vector3.zero ? Vector3.up : hitNormal, Velocity.normalized);
                if (events != null)
                {
                    events.Events.SendEvent(hit);
                }
                if (hit.IsLethal)
                {
                    Kill(DamageType.Body, DeathType.Damage);
                }
            }
        }

        /// <summary>
        /// The triggerable flag is passed through as isFromSweet.
        /// </summary>
        public void TriggerOther(Transform other, Collider otherCollider, bool triggerable)
        {
            TriggerOther(other, otherCollider, default(Vector3), triggerable, default(Vector3));
        }
        #endregion

        #region Damage and death
        /// <summary>
        /// The newest override, if it is a PlayerControlOverride, sees the damage first. Without a
        /// health component any nonzero damage kills outright; otherwise health decides.
        /// </summary>
        private void OnDamageInteraction(DamageInteractionEvent e)
        {
            if (IsDead)
            {
                return;
            }
            CleanOverrides();
            var controlOverride = _controlOverrides.Count > 0 ? _controlOverrides[_controlOverrides.Count - 1] as PlayerControlOverride : null;
            if (controlOverride != null)
            {
                controlOverride.OnDamageInteraction(e);
            }
            if (Health == null)
            {
                if (e.Damage != 0)
                {
                    Kill(e.DamageType, e.DeathType);
                }
                return;
            }
            Health.OnDamageInteraction(e);
        }

        /// <summary>
        /// Accepts every change unless a damaging change arrives while dead, and passes it to the
        /// active Motor. Health at or below 0 kills; otherwise the player plays hurt and is knocked
        /// back only when in Default state and not position-locked.
        /// </summary>
        private void OnHealthStateChange(HealthStateChangeEvent e)
        {
            if (IsDead && e.IsDamaging)
            {
                return;
            }
            e.Accept();
            if (ActiveMotor != null)
            {
                ActiveMotor.TakeDamage(e);
            }
            if (!e.IsDamaging)
            {
                return;
            }
            var damage = e.DamageInteractionEvent;
            if (e.NewState <= 0)
            {
                Kill(damage != null ? damage.DamageType : DamageType.Default, damage != null ? damage.DeathType : DeathType.Damage);
                return;
            }
            if (VisualController != null)
            {
                VisualController.SetAnimTrigger("Hurt");
            }
            Vector3 away = damage != null && damage.Direction != Vector3.zero ? damage.Direction : -transform.forward;
            away.y = 0f;
            if (ControllerState == PlayerControllerState.Default && _positionLocks.CheckLocks() == false)
            {
                ForceJumpWithVelocity(away.normalized * WalkSpeed * 0.5f + Vector3.up * JumpSpeed(1f), PlayerJumpType.Knockback);
            }
        }

        /// <summary>
        /// Direction is flattened and normalized, falling back to backwards when zero, with a
        /// 1.5-unit hop at walking speed.
        /// </summary>
        private void OnKnockback(KnockbackInteractionEvent e)
        {
            Vector3 away = e.Direction != Vector3.zero ? e.Direction : -transform.forward;
            away.y = 0f;
            ForceJumpWithVelocity(away.normalized * WalkSpeed + Vector3.up * JumpSpeed(1.5f), PlayerJumpType.Knockback);
            e.Accept();
        }

        /// <summary>
        /// Direction is used as given, without flattening or normalizing.
        /// </summary>
        private void OnStun(StunInteractionEvent e)
        {
            ForceJumpWithVelocity(e.Direction * WalkSpeed * 0.5f + Vector3.up * JumpSpeed(1f), PlayerJumpType.AirStunJump);
            e.Accept();
        }

        /// <summary>
        /// Uses the event's force and jump type and refreshes the double jump.
        /// </summary>
        private void OnBounce(BounceInteractionEvent e)
        {
            JumpWithVelocity(e.Force, e.JumpType, e.OverrideHorizontalVelocity, true, false);
            e.Accept();
        }

        private void OnForceDirectionChange(ForceDirectionChangeEvent e)
        {
            transform.rotation = e.Rotation;
        }

        /// <summary>
        /// Runs once per death: drops any pickup, clears actions and states, marks the player dead
        /// and Gone, records death information and starts the respawn timer. FixedUpdate then keeps
        /// the velocity at zero.
        /// </summary>
        public void Kill(DamageType damageType, DeathType deathType)
        {
            if (IsDead)
            {
                return;
            }
            TryDropPickup(false, false);
            ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
            IsDead = true;
            MoveState = PlayerMoveState.Gone;
            ClearVelocity();
            if (VisualController != null)
            {
                VisualController.SetAnimTrigger("Death");
            }
            CheckpointManager.SetDeathInformation(damageType, deathType);
            Events.SendEvent("player_died");
            StartCoroutine(RespawnAfter(DeathRespawnDelay));
        }

        /// <summary>
        /// With a GameHook the checkpoint scene is reloaded and the coroutine ends. Otherwise
        /// health is restored and the player is warped to the checkpoint in place, firing the
        /// override respawn trigger once.
        /// </summary>
        private IEnumerator RespawnAfter(float delay)
        {
            yield return new WaitForSeconds(delay);
            if (GameHook.Instance != null)
            {
                GameHook.Instance.LoadScene(CheckpointManager.GetCheckpointScene(), GameHook.LoadType.LifeLost);
                yield break;
            }
            if (Health != null)
            {
                Health.CurrentHealth = Health.MaxHealth;
            }
            IsDead = false;
            MoveState = PlayerMoveState.InAir;
            LastSpawn = Time.time;
            Vector3 position;
            CheckpointManager.GetOrCreateCheckpointPosition(out position);
            Warp(position, true);
            if (!string.IsNullOrEmpty(OverrideRespawnEvent) && VisualController != null)
            {
                VisualController.SetAnimTrigger(OverrideRespawnEvent);
            }
            OverrideRespawnEvent = null;
        }
        #endregion
    }
}
