/*
 * Runs one enemy NPC: its life cycle from alive through stunned, dying and dead, its reactions to
 * player interactions, and its physics while knocked back, thrown or waiting. Interaction events
 * (bonk, bounce, throw, swipe, burrow exit) reach handlers registered in Start on the local event
 * bus. Each handler turns them into damage, stun and knockback events sent back through the same
 * bus. The State setter is the hub: every real change records the previous state and runs
 * OnStateChange, which grants score, flips or unflips the body, and destroys the object on death.
 * FixedUpdate runs the timed knockback first and then DoUpdate, which counts down wait and stun
 * timers and otherwise hands control to the active or passive controller.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Melbetix.Events;
using Melbetix.Unity.Events;
using Melbetix.Unity.Physics;
using Melbetix.SuperLucky.Interactions;
using Melbetix.SuperLucky.Gameplay.Npc;
using Melbetix.SuperLucky.Gameplay.Pickups;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Gameplay.Physics;
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Gameplay.Burrow;
using Melbetix.SuperLucky.Gameplay.Character;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Telemetry;

[RequireComponent(typeof(LocalEvents))]
public class NPCElement : Element, ITargetable, IGrantShimmers
{
    /// <summary>
    /// Unity serializes enum fields as integers, so Unknown = 0 is what an unset _enemyType reads
    /// as, and inserting a name before existing ones would shift the stored values of every later
    /// entry.
    /// </summary>
    public enum EnemyType
    {
        Unknown = 0,

        BadPole,
        BatSwooper,
        BigChasingSteggie,
        BigEmber,
        BigSteggie,
        BomBat,
        BoxMonster,
        BuzzKill,
        ChasingSteggie,
        Crumble,
        Ember,
        EmberGrand,
        EmberTiny,
        FlipFlap,
        Flutter,
        GolemBaby,
        KingCrumble,
        PumpkinHead,
        PumpkinHeadHead,
        Steggie,
        Underfoot,
        WildWeed,
        Wriggle,
        Garlic,
        Cucumber,
        Mimic,
        FeralGhost
    }

    /// <summary>
    /// Shared tuning values. Some are reused beyond their names: ShortInteractionCooldown is also
    /// the flip lerp time, KnockbackJumpHeight is also the minimum upward contact normal that ends
    /// a knockback, and StunShakeTweenRadius also times the post-knockback stun velocity lock.
    /// </summary>
    public const float MinKnockbackSpeed = 10f;
    public const float MaxKnockbackSpeed = 100f;
    public const float PickupSpawnDelayAfterDeath = 0.25f;
    public const float CollectableSpawnRadius = 4f;
    public const float ReactionBounceHeight = 2f;
    public const float StrongReactionBounceHeight = 4f;
    public const int KillScore = 100;
    public const int JuggleScore = 20;
    public const float StunShakeTweenDuration = 0.5f;
    public const float StunShakeTweenRadius = 0.1f;
    public const float KnockbackJumpHeight = 0.25f;
    public const float DefaultAlertJumpHeight = 1f;
    public const float ShortInteractionCooldown = 0.15f;

    [Header("Combat")]
    public bool CanBeStunned = true;
    public float WaitDurationAfterStun = 0.25f;
    public bool FlipsWhenStunned = true;
    public bool SpinsWhenStunned = true;
    public bool ReleaseConstraintsOnStun = true;
    public bool CanBeKicked = true;
    [Tooltip("NPC is knocked back when near another NPC that is squished (jumped on)")]
    public bool KnockedBackNearSquish = true;
    public bool BounceSourceOnBonk = true;
    public bool BounceOnSwipe = true;
    public bool CanBeBounceTarget = true;

    [Header("Alert")]
    public bool WaitAfterAlert = true;
    public float WaitDurationAfterAlert = 1f;
    public bool JumpsOnAlert = true;
    public bool WaitsAfterDamaging = true;

    [Header("Movement")]
    public bool LookRotationIsHorizontal = true;
    public bool LockHorizontalVelocityWhileWaiting = true;
    public bool CaresAboutFallingWithTarget = true;
    public bool ChaseEnabled = true;
    [Tooltip("Maximum velocity to shoot out death pieces")]
    public float DeathPieceMaxVelocity = 5f;
    Vector3 _upVector = Vector3.up;
    public Vector3 UpVector
    {
        get
        {
            return _upVector;
        }

        set
        {
            _upVector = value;
        }
    }

    [SerializeField]
    EnemyType _enemyType;
    public EnemyType EnemyTypeValue => _enemyType;

    public CharacterHealth Health { get; private set; }
    public bool IsCloseToEdge { get; set; }
    public float LastKnockback { get; private set; }

    /// <summary>
    /// Setting true stamps LastKnockback, which OnCollisionStay and the stunned branch of DoUpdate
    /// use as a grace period; setting false restores the drag captured in Start and clears Thrown.
    /// </summary>
    public bool KnockedBack
    {
        get { return _knockedBack; }
        set
        {
            _knockedBack = value;
            if (_knockedBack)
            {
                LastKnockback = Time.time;
            }
            else
            {
                RevertThrownState();
            }
        }
    }
    /// <summary>
    /// When set, each stun after the first grants juggle score in StunFor.
    /// </summary>
    public bool GrantsJugglePoints;

    [Tooltip("If checked, NPC uses normals instead of positioning to determine if it can be squished.")]
    public bool IsLarge;

    public bool KnockbackAfterDamaging;
    float _knockbackDuration;
    float _knockbackEndTime;
    float _knockbackSpeed;
    float _knockbackSpeedOriginal;
    Vector3 _repelPosition;

    [HideInInspector]
    public bool CreatesCoinOnDeath;
    public bool CaresAboutFallingAllTheTime;

    [Header("Controllers")]
    public NPCControllerElement PassiveController;
    public NPCControllerElement ActiveController;

    /// <summary>
    /// _targetHasReference remembers that a target was assigned, so a later destroyed target, which
    /// Unity's overloaded == reports as null, can still be told apart from never having had one.
    /// </summary>
    GameObject _target;
    bool _targetHasReference;

    public bool InVisualSimulationRange { get; private set; }

    [HideInInspector]
    public bool Thrown;
    /// <summary>
    /// Only checked in Die, where it suppresses the kill telemetry event.
    /// </summary>
    [HideInInspector]
    public bool MostlyHarmless;

    /// <summary>
    /// Stamped by CooldownPlayerInteraction; the cooldown holds for ShortInteractionCooldown (0.15
    /// s) after that time.
    /// </summary>
    float _lastInteractionCooldownBegin;

    public bool IsPlayerInteractionOnCooldown
    {
        get
        {
            return Time.time < _lastInteractionCooldownBegin + ShortInteractionCooldown;
        }
    }

    [Header("OnDeath")]

    [FormerlySerializedAs("CanBePickedUp")]
    public bool SpawnsBallProjectile;
    [FormerlySerializedAs("PickupPrefab"), Tooltip("Prefab that persists after death that becomes an interactable projectile for the player")]
    public GameObject BallProjectilePrefab;
    [FormerlySerializedAs("PickupEffectOnSpawn"), Tooltip("An effect to play and attach to the pickup on spawn.  Pickup must have BallPhysics")]
    public string BallProjectileSpawnEffect;
    [Tooltip("Prefab pieces that spawn after death that have collision, but no other interaction")]
    public GameObject[] DeathPieces;
    [Tooltip("Pickups on death and how they're deployed")]
    public PickupSpawnData _pickupSpawnData;
    [SerializeField]
    bool _dontDispenseRewardIfKilledByTrigger;

    /// <summary>
    /// Saved by ReleaseConstraints and restored by ReapplyConstraints; _constraintsReleased keeps a
    /// second release from overwriting the saved values with the already-cleared ones.
    /// </summary>
    RigidbodyConstraints _oldConstraints;
    bool _wasKinematic;

    bool _constraintsReleased;

    bool _knockedBack;
    /// <summary>
    /// The drag read in Start, restored whenever KnockedBack goes false, since SetKnockbackState
    /// sets drag to 0.
    /// </summary>
    float _groundedDrag;

    bool _hasDoneStunTween;
    /// <summary>
    /// _flippedRotation doubles as a flag: a w of 0 means no flipped rotation is stored, and UnFlip
    /// resets it to the zero quaternion.
    /// </summary>
    Quaternion _stunRotation;
    Quaternion _flippedRotation;
    bool _isFlipped;
    public bool IsFlipped => _isFlipped;

    public NPCState PreviousState => _previousState;
    NPCState _previousState;

    NPCState _state;
    public NPCState State
    {
        get
        {
            return _state;
        }

        // Assigning the current state does nothing, so a repeated stun needs StunFor's
        // forceRetriggerStateChange to rerun OnStateChange.
        set
        {
            if (_state != value)
            {
                _previousState = _state;
                _state = value;
                // Refreshed on every real state change so DoUpdate can notice a target that gets
                // destroyed afterwards.
                _targetHasReference = Target != null;
                OnStateChange();
            }
        }
    }

    public float StateBeginTime { get; private set; }
    SwipeInteractionEvent _lastSwipeEvent;

    NPCVisualElement _visual;

    public NPCVisualElement Visual
    {
        get
        {
            // Created on first access if the GameObject lacks the component, so callers always get
            // an instance.
            if(_visual == null)
            {
                _visual = this.EnsureComponent<NPCVisualElement>();
            }
            return _visual;
        }
    }

    public bool IsAlive => State != NPCState.Dead && State != NPCState.Dying;

    public bool ShouldSimulate => IsAlive && State != NPCState.Stunned;

    public bool IsStunned => State == NPCState.Stunned;

    AbstractGoTween _activeTween;

    bool _spawnedDeathPrefabs;
    /// <summary>
    /// Rigidbodies of everything spawned on death; PassSwipeEventToDeathObjects sends each a swipe
    /// so the pieces fly away from the player.
    /// </summary>
    List<UnityEngine.Object> _spawnedObjects = new List<Object>();

    [SerializeField]
    bool _killScoreEnabled = true;

    public bool KillScoreEnabled
    {
        get
        {
            // Scoring needs both this NPC's flag and the active level not disabling scoring; the
            // setter only changes the NPC's own flag.
            return _killScoreEnabled && !GameConfiguration.Instance.ActiveLevelSettings.DisableScoring;
        }

        set
        {
            _killScoreEnabled = value;
        }
    }

    public Vector3 Waypoint { get; set; }
    public NPCWaypointMotor ActiveMotor { get; set; }
    public float WaitRemaining { get; set; }
    public float StunRemaining { get; set; }
    public int Combo { get; set; }
    public int StunCombo { get; set; }
    public int LastJumpFrame { get; private set; }

    [SerializeField]
    bool _dieOnTrigger;
    [SerializeField]
    string _deathTrigger;
    public DeathType DeathType { get; private set; }
    bool _isBurrowing;

    /// <summary>
    /// WaitRemaining is counted down in DoUpdate; while positive, neither controller runs.
    /// </summary>
    public bool IsWaiting => WaitRemaining > 0f;

    /// <summary>
    /// Controllers read this rather than Target, so clearing ChaseEnabled stops chasing without
    /// losing the target.
    /// </summary>
    public GameObject ChaseTarget => ChaseEnabled ? _target : null;

    public bool IsBurrowing
    {
        get
        {
            return _isBurrowing;
        }
        set
        {
            _isBurrowing = value;
            // Any NpcDamageBurrowInteraction on the same object is told about every assignment,
            // even one that keeps the value unchanged.
            var npcBurrowInteraction = GetComponent<NpcDamageBurrowInteraction>();
            if (npcBurrowInteraction != null)
            {
                npcBurrowInteraction.NpcBurrowStateChanged();
            }
        }
    }

    public bool CanDamagePlayer
    {
        get
        {
            // Reports false when there is no ResponseKillsPlayerOnHitElement; the setter then does
            // nothing.
            var npcDamage = GetComponent<ResponseKillsPlayerOnHitElement>();
            if (npcDamage != null)
                return npcDamage.CanDamagePlayer;
            return false;
        }

        set
        {
            var npcDamage = GetComponent<ResponseKillsPlayerOnHitElement>();
            if (npcDamage != null)
                npcDamage.CanDamagePlayer = value;
        }
    }

    public int ShimmerSpawnCount => CreatesCoinOnDeath ? 1 : 0;
    public int SpecialSpawnCount => 0;

    public GameObject Target
    {
        get
        {
            return _target;
        }
        set
        {
            // The second condition lets assigning null go through when the stored target has been
            // destroyed: Unity treats it as equal to null, but listeners still need
            // NPCTargetChangedEvent.
            if (_target != value || (value == null && _targetHasReference))
            {
                _target = value;
                OnTargetChange();
            }
        }
    }

    #region ITargetable Implementation

    public GameObject Source
    {
        get
        {
            return gameObject;
        }
        set
        {
            // For player controlled targetable only:
            // never happens on NPCs.
        }
    }

    #endregion

    public void KnockbackFromPlayer()
    {
        // Pushes the NPC away from the player at speed 9 for 0.6 s; with the linear decay in
        // UpdateKnockback that is a loss of 15 per second, reaching 0 exactly at the end.
        KnockbackFromPosition(PlayerController.Instance.transform.position, 9f, 0.6f);
    }

    public void KnockbackFromPosition(Vector3 origin, float speed, float duration)
    {
        // A knockback still running is not restarted or redirected by a new one.
        if (_knockbackEndTime > Time.time)
            return;

        var awayFromSource = origin - transform.position;
        // Stores a point one unit toward the origin; UpdateKnockback subtracts it from the current
        // position each step, which gives the direction away from the origin.
        _repelPosition = transform.position + awayFromSource.normalized;
        _knockbackDuration = duration;
        _knockbackEndTime = Time.time + duration;
        _knockbackSpeedOriginal = speed;
        _knockbackSpeed = speed;
    }

    public Vector3 GetTargetPosition(float _deltaTime = 0f)
    {
        // Returns a target center position, speculative of the target velocity in the next frame
        if (Target == null)
            return Vector3.zero;

        // Player targets supply their own predicted aim point for _deltaTime ahead; any other
        // target uses its current position.
        var pc = Target.GetComponent<PlayerController>();
        if (pc != null)
        {
            return pc.GetBestTargetingPosition(_deltaTime);
        }
        else
        {
            return Target.transform.position;
        }
    }

    public void CooldownPlayerInteraction()
    {
        _lastInteractionCooldownBegin = Time.time;
    }

    /// <summary>
    /// Called from the KnockedBack setter when it turns false, so thrown state and drag always end
    /// together with the knockback.
    /// </summary>
    void RevertThrownState()
    {
        Thrown = false;
        Rigidbody rigidbody = GetComponent<Rigidbody>();
        if (rigidbody != null)
            rigidbody.drag = _groundedDrag;
    }

    public void SetKnockbackState(bool thrown = false)
    {
        Rigidbody rigidbody = GetComponent<Rigidbody>();
        // Kinematic or missing bodies cannot be knocked back, and KnockedBack stays untouched for
        // them.
        if (rigidbody == null || rigidbody.isKinematic)
            return;

        rigidbody.drag = 0f;
        KnockedBack = true;
        if (thrown)
        {
            Thrown = true;
        }
        // Zeroing the end time stops the timed knockback in UpdateKnockback from driving or later
        // resetting this physics-driven knockback; it ends on landing in OnCollisionStay.
        _knockbackEndTime = 0f;
    }

    public bool IsMotorInvulnerable()
    {
        // Exact type match, so controllers derived from NpcBurrowChasingController are never
        // treated as invulnerable here.
        if (ActiveController != null &&
            ActiveController.GetType() == typeof(NpcBurrowChasingController))
        {
            var controller = (NpcBurrowChasingController)ActiveController;
            return controller.IsBurrowing();
        }
        
        return false;
    }

    void OnBonkInteraction(BonkInteractionEvent e)
    {
        if (IsMotorInvulnerable())
        {
            return;
        }
        // Bounces the bonking object off the top of this NPC and consumes the event, so it is not
        // handled further.
        if (BounceSourceOnBonk)
        {
            e.Consume();
            e.SendBack(new BounceInteractionEvent(
                this,
                transform.up,
                ReactionBounceHeight,
                StrongReactionBounceHeight,
                false,
                PlayerJumpType.PlatformBounce,
                0f
            ));
        }

        // Damage, stun and knockback each go to the local bus; the bonk counts as accepted if any
        // one of the three was accepted.
        var dmgResult = new DamageInteractionEvent(e.SourceComponent, DamageType.Bonked, 1, DeathType.Damage, new Vector3(), 0f, false, EnemyType.Unknown);
        Events.SendEvent(dmgResult);

        var stunResult = new StunInteractionEvent(e.SourceComponent, 1, DamageType.Bonked, DeathType.Damage, new Vector3());
        Events.SendEvent(stunResult);

        // Knockback direction runs from the bonking object toward this NPC.
        var knockbackResult = new KnockbackInteractionEvent(e.SourceComponent, 1, (transform.position - e.SourceComponent.transform.position).normalized, DeathType.Damage, 0f);
        Events.SendEvent(knockbackResult);

        if (dmgResult.IsAccepted || stunResult.IsAccepted || knockbackResult.IsAccepted)
        {
            e.Accept();
        }
    }

    void OnBounceInteraction(BounceInteractionEvent e)
    {
        if (IsMotorInvulnerable())
        {
            return;
        }

        // Marks the NPC thrown before the damage events, so later collisions run the thrown path
        // in OnCollisionEnter.
        SetKnockbackState(true);

        var dmgResult = new DamageInteractionEvent(e.SourceComponent, DamageType.BouncedOn, 1, DeathType.Damage, new Vector3(), 0f, false, EnemyType.Unknown);
        Events.SendEvent(dmgResult);

        var stunResult = new StunInteractionEvent(e.SourceComponent, 1, DamageType.BouncedOn, DeathType.Damage, new Vector3());
        Events.SendEvent(stunResult);

        var knockbackResult = new KnockbackInteractionEvent(e.SourceComponent, 1, new Vector3(), DeathType.Damage, 0f);
        Events.SendEvent(knockbackResult);

        if (dmgResult.IsAccepted || stunResult.IsAccepted || knockbackResult.IsAccepted)
        {
            e.Accept();
        }
    }

    void OnThrowInteraction(ThrowInteractionEvent e)
    {
        if (IsMotorInvulnerable())
        {
            return;
        }

        SetKnockbackState(true);
    }

    void OnSwipeInteraction(SwipeInteractionEvent e)
    {
        if (IsMotorInvulnerable())
        {
            return;
        }

        // Swipes are always accepted; _lastSwipeEvent is kept for handing to death pieces if the
        // NPC dies.
        e.Accept();
        _lastSwipeEvent = e;

        var dmgResult = new DamageInteractionEvent(e.SourceComponent, DamageType.TailSwiped, e.DamageAmount, DeathType.Swiped, e.Direction);
        Events.SendEvent(dmgResult);

        // The swipe combo number sets the stun and knockback strength, so later hits in a combo
        // can act harder.
        var stunResult = new StunInteractionEvent(e.SourceComponent, e.ComboNumber, DamageType.TailSwiped, DeathType.Swiped, e.Direction);
        Events.SendEvent(stunResult);

        var knockbackResult = new KnockbackInteractionEvent(e.SourceComponent, e.ComboNumber, e.Direction, DeathType.Damage, 0f);
        Events.SendEvent(knockbackResult);

        // A swipe that landed slows time briefly; one that had no effect only wobbles the visual.
        if (dmgResult.IsAccepted || stunResult.IsAccepted || knockbackResult.IsAccepted)
        {
            TimeController.SlowTime(StunShakeTweenRadius, StunShakeTweenRadius, StunShakeTweenRadius);
        }
        else
        {
            Visual.TriggerWobble();
        }

        // Tells the swiper whether the hit broke something (the NPC has health) or only blew it
        // about.
        e.SwipeResultReaction = (this.Health != null ? SwipeResultReaction.Breaks : SwipeResultReaction.WooshInWind);
    }

    void OnExitBurrowInteraction(ExitBurrowInteractionEvent e)
    {
        // The damage source here is this NPC itself, while stun and knockback carry the burrowing
        // source with a fixed strength of 2.
        var dmgResult = new DamageInteractionEvent(this, DamageType.BurrowedJump, 1, DeathType.Damage, e.SourceDirection, e.SourceTimeInAir);
        Events.SendEvent(dmgResult);

        var stunResult = new StunInteractionEvent(e.SourceComponent, 2, DamageType.BurrowedJump, DeathType.Damage, new Vector3());
        Events.SendEvent(stunResult);

        var knockbackResult = new KnockbackInteractionEvent(e.SourceComponent, 2, new Vector3(), DeathType.Damage, 0f);
        Events.SendEvent(knockbackResult);

        if (dmgResult.IsAccepted || stunResult.IsAccepted || knockbackResult.IsAccepted)
        {
            e.Accept();
        }
    }

    void OnDamageInteraction(DamageInteractionEvent e)
    {
        // Damage is applied only through CharacterHealth; NPCs without one ignore damage events.
        var cHealth = Health;
        if (cHealth != null)
            cHealth.OnDamageInteraction(e);
    }

    public void Shake(float duration)
    {
        // Durations snap to the nearest full beat of the music clock, and any running tween is
        // removed first so only one tween moves the transform.
        duration = MusicClockSubscriber.DurationToNearestBeat(duration, BeatType.Full);

        if (_activeTween != null)
        {
            Go.removeTween(_activeTween);
        }

        _activeTween = Go.to(transform, duration, new GoTweenConfig().shake(Vector3.one * StunShakeTweenRadius, GoShakeType.Position, 2, false));
    }

    public void WaitFor(float duration, bool useBeat = true)
    {
        if (useBeat)
        {
            duration = MusicClockSubscriber.DurationToNearestBeat(duration, BeatType.Full);
        }

        // Waits only ever lengthen: WaitRemaining 0.3 and WaitFor(1) gives 1 (after beat
        // rounding), while WaitFor(0.2) leaves 0.3. NPCBeginWaitingEvent fires only on the change
        // from not waiting to waiting.
        var wasWaiting = WaitRemaining > 0f;
        WaitRemaining = Mathf.Max(WaitRemaining, duration);

        if (WaitRemaining > 0f && !wasWaiting)
        {
            Events.SendEvent(new NPCBeginWaitingEvent(this));
        }
    }

    public void WaitAsIfThrown(float duration)
    {
        // Each flag is turned off for the duration and set back to true afterwards, and only if it
        // was on to begin with, so an NPC configured with it off stays off.
        if (LockHorizontalVelocityWhileWaiting)
        {
            HelperFunctions.ToggleValue(
                (bool state) =>
                {
                    LockHorizontalVelocityWhileWaiting = state;
                },
                false,
                true,
                duration
            );
        }

        WaitFor(duration);

        NPCVisualElement visual = Visual;
        if (visual != null && visual.CanSetCurrentSpeed)
        {
            HelperFunctions.ToggleValue(
                (bool state) =>
                {
                    visual.CanSetCurrentSpeed = state;
                },
                false,
                true,
                duration
            );
        }
    }

    public void CreateShimmerFlyoff()
    {
        WorldPickup.CreateShimmerFlyoff(transform.position);
    }

    public void Jump(Vector3 jumpVelocity)
    {
        Rigidbody rb = GetComponent<Rigidbody>();

        if (rb == null || rb.isKinematic)
            return;

        // LastJumpFrame lets other code tell a jump from this frame apart from ordinary motion.
        LastJumpFrame = Time.frameCount;
        rb.velocity = jumpVelocity;
        if (Visual != null)
        {
            Visual.TriggerJump();
        }
    }

    public void Jump(float height)
    {
        Rigidbody rb = GetComponent<Rigidbody>();

        if (rb == null || rb.isKinematic)
            return;

        LastJumpFrame = Time.frameCount;
        // Replaces only the vertical velocity, with the speed computed from the height and
        // gravity's magnitude; horizontal motion is kept.
        float vel = Ballistics.CalculateVerticalSpeed(height, -Physics.gravity.y);
        var v = rb.velocity;
        v.y = vel;
        rb.velocity = v;
        if (Visual != null)
        {
            Visual.TriggerJump();
        }
    }

    public void ReleaseConstraints()
    {
        Rigidbody rb = GetComponent<Rigidbody>();

        if (rb != null && !_constraintsReleased)
        {
            _constraintsReleased = true;
            _oldConstraints = GetComponent<Rigidbody>().constraints;
            _wasKinematic = GetComponent<Rigidbody>().isKinematic;
            // Frees every axis and makes the body dynamic so a stunned NPC can tumble;
            // ReapplyConstraints restores both saved values.
            rb.constraints = RigidbodyConstraints.None;
            rb.isKinematic = false;

        }
    }

    public void ReapplyConstraints()
    {
        Rigidbody rb = GetComponent<Rigidbody>();

        if (rb != null && _constraintsReleased)
        {
            _constraintsReleased = false;
            rb.isKinematic = _wasKinematic;
            rb.constraints = _oldConstraints;
        }
    }

    void SpawnBallProjectile()
    {
        {
            // Runs once per NPC; _spawnedDeathPrefabs is set in Die after the first spawn.
            if (SpawnsBallProjectile && BallProjectilePrefab && !_spawnedDeathPrefabs)
            {
                // The NPC's own colliders are switched off first so the spawned projectile does
                // not collide with the body it came out of.
                HelperFunctions.ToggleAllColliders(transform, false, true, false);
                GameObject pickup = Instantiate(BallProjectilePrefab, transform.position + Vector3.up * 2f, transform.rotation);
                Rigidbody rb = pickup.GetComponent<Rigidbody>();
                if (rb != null && !rb.isKinematic)
                {
                    rb.velocity = Vector3.up * Ballistics.CalculateVerticalSpeed(2, -Physics.gravity.y);
                    // The vertical speed set above is kept while x and z are replaced, each random
                    // within ±DeathPieceMaxVelocity (±5 by default); angular velocity gets the
                    // same range on every axis.
                    rb.velocity = new Vector3(Random.Range(-DeathPieceMaxVelocity, DeathPieceMaxVelocity), rb.velocity.y, Random.Range(-DeathPieceMaxVelocity, DeathPieceMaxVelocity));
                    rb.angularVelocity = new Vector3(Random.Range(-DeathPieceMaxVelocity, DeathPieceMaxVelocity), Random.Range(-DeathPieceMaxVelocity, DeathPieceMaxVelocity), Random.Range(-DeathPieceMaxVelocity, DeathPieceMaxVelocity));
                    BallPhysics pickupPhysics = rb.GetComponent<BallPhysics>();
                    if (pickupPhysics)
                    {
                        pickupPhysics.ActivateBounceTracking(0);
                        if (!string.IsNullOrEmpty(BallProjectileSpawnEffect))
                        {
                            EffectUtil.PlayEffect(pickupPhysics, BallProjectileSpawnEffect, false, false);
                        }
                    }
                    // Only non-kinematic projectiles are tracked, so only they receive the swipe
                    // from PassSwipeEventToDeathObjects.
                    _spawnedObjects.Add(rb);
                }
            }
        }
    }

    /// <summary>
    /// Only moves a live NPC into Dying and records the cause; Die must still be called to finish
    /// the death.
    /// </summary>
    public void BeginDying(DeathType deathType)
    {
        if (IsAlive)
        {
            State = NPCState.Dying;
            DeathType = deathType;
        }
    }

    public void Die(DamageInteractionEvent damageCause)
    {
        Die(damageCause.DeathType, damageCause.DamageType);
    }

    public void Die(DeathType deathType, DamageType damageType = DamageType.Default)
    {
        // A second call after death is ignored, which matters because DoUpdate calls Die on every
        // step below DeathY.
        if (State == NPCState.Dead)
            return;

        if (IsAlive)
        {
            // Going through Dying first runs its OnStateChange branch (sounds stopped, tween
            // removed, combo captured) before the Dead branch grants score using that combo.
            State = NPCState.Dying;
        }

        if (_pickupSpawnData != null)
        {
            // Position is read now so the delayed spawn uses where the NPC died,
            // PickupSpawnDelayAfterDeath (0.25 s) later, with a random rotation about the up axis.
            var pos = transform.position;
            StaticCoroutine.Do(() =>
            {
                _pickupSpawnData.DoEffect(pos, Quaternion.AngleAxis(UnityEngine.Random.value * 360, Vector3.up));
            
            }, PickupSpawnDelayAfterDeath);
        }

        // The Dead branch of OnStateChange calls Destroy, which Unity defers to the end of the
        // frame, so the spawns and telemetry below still run on this object.
        State = NPCState.Dead;
        SpawnBallProjectile();
        SpawnDeathPrefabs();
        PassSwipeEventToDeathObjects();
        _spawnedDeathPrefabs = true;

        // Enables SelfDestruct only when the visual will not play its own death effect.
        if (!Visual.DeathEffectEnabled && GetComponent<SelfDestruct>() != null)
        {
            GetComponent<SelfDestruct>().enabled = true;
        }

        if (!MostlyHarmless)
        {
            TelemetryClientWrapper.EnemyKilledEvent killEvent = new TelemetryClientWrapper.EnemyKilledEvent();
            // Reports the enemy type, damage type, death type and the Combo captured on entering
            // Dying.
            killEvent.SetValues(_enemyType.ToString(), damageType.ToString(), deathType.ToString(), Combo);
            TelemetryClientWrapper.FireEvent(killEvent);
        }
    }

    void SpawnDeathPrefabs()
    {
        if (_spawnedDeathPrefabs)
        {
            return;
        }
        // Each piece spawns 0.25 above the NPC with x and z offset randomly by up to 1, then gets
        // the same random launch as the ball projectile.
        foreach (GameObject pieceBase in DeathPieces)
        {
            HelperFunctions.ToggleAllColliders(transform, false, true, false);
            Vector3 pos = transform.position + Vector3.up * 0.25f;
            pos.x += Random.Range(-1f, 1f);
            pos.z += Random.Range(-1f, 1f);
            GameObject instance = Instantiate(pieceBase, pos, transform.rotation);
            Rigidbody rb = instance.GetComponent<Rigidbody>();
            if (rb != null && !rb.isKinematic)
            {
                rb.velocity = Vector3.up * Ballistics.CalculateVerticalSpeed(2, -Physics.gravity.y);
                rb.velocity = new Vector3(Random.Range(-DeathPieceMaxVelocity, DeathPieceMaxVelocity), rb.velocity.y, Random.Range(-DeathPieceMaxVelocity, DeathPieceMaxVelocity));
                rb.angularVelocity = new Vector3(Random.Range(-DeathPieceMaxVelocity, DeathPieceMaxVelocity), Random.Range(-DeathPieceMaxVelocity, DeathPieceMaxVelocity), Random.Range(-DeathPieceMaxVelocity, DeathPieceMaxVelocity));
                _spawnedObjects.Add(rb);
            }
        }
    }

    public void PassSwipeEventToDeathObjects()
    {
        // Non-Rigidbody entries fall back to the last swipe that hit the NPC; each Rigidbody gets
        // a fresh swipe aimed horizontally away from the player.
        SwipeInteractionEvent swipeEvent = _lastSwipeEvent;
        if (_spawnedObjects.Count > 0)
        {
            for (int i = 0; i < _spawnedObjects.Count; ++i)
            {
                var obj = _spawnedObjects[i];
                Rigidbody rb = obj as Rigidbody;
                if (rb != null)
                {
                    Vector3 dir = rb.transform.position - PlayerController.Instance.transform.position;
                    dir.y = 0f;
                    swipeEvent = new SwipeInteractionEvent(PlayerController.Instance,
                                                                rb.GetComponent<Collider>(),
                                                                0,
                                                                1,
                                                                dir,
                                                                PlayerController.Instance.AttackController.TailSwipeSmashSpeed,
                                                                PlayerController.Instance.AttackController.TailSwipeNoTargetSpeed, null, null, false);
                }
                if (obj == null) continue;
                // The object ignores further hits from the event it is about to receive, and no
                // swipe is passed on while the player is stomping.
                swipeEvent.Ignore(obj);
                if (swipeEvent.Player != null && swipeEvent.Player.AttackController.IsStomping) continue;
                Component comp = obj as Component;
                if (comp != null)
                {
                    // Sent after a 0.01 s delay, so the pieces receive the swipe after they are
                    // set up.
                    StaticCoroutine.Do(() =>
                        {
                            comp.SendEvent(swipeEvent);
                        }, 0.01f);
                }
            }
        }
    }

    public void ApplyMotor(Vector3 waypoint, float deltaTime)
    {
        // A disabled or missing motor makes this a no-op; the overload below drives toward the
        // stored Waypoint.
        if (ActiveMotor != null && ActiveMotor.enabled)
        {
            ActiveMotor.ApplyMotor(waypoint, deltaTime);
        }
    }

    public void ApplyMotor(float deltaTime)
    {
        ApplyMotor(Waypoint, deltaTime);
    }

    public void SetTargetSpeed(float speed)
    {
        if (ActiveMotor != null)
        {
            ActiveMotor.TargetSpeed = speed;
        }
    }

    public void SetAccellerationOverride(float accel)
    {
        if (ActiveMotor != null)
        {
            ActiveMotor.SetAccellerationOverride(accel);
        }
    }

    public void ClearAccelerationOverride()
    {
        if (ActiveMotor != null)
        {
            ActiveMotor.ClearAccelerationOverride();
        }
    }

    public bool StunFor(float duration, bool forceRetriggerStateChange = false)
    {
        // Returns false, with no score and no stun, for NPCs that cannot be stunned or are already
        // dying or dead.
        if (!CanBeStunned)
            return false;

        if (State == NPCState.Dying || State == NPCState.Dead)
        {
            return false; //already dying, no juggle points awarded
        }

        if (GrantsJugglePoints)
        {
            // Post-increment: the first stun takes StunCombo from 0 to 1 with no score; the second
            // (1 to 2) grants GetComboValue(0, 20), the third GetComboValue(1, 20), and so on.
            // OnCollisionStay resets it on landing.
            if (StunCombo++ >= 1)
            {
                //just give juggle points for the 2nd thru Nth bounce
                Score.Grant(Score.GetComboValue(StunCombo - 2, JuggleScore), transform.position);
            }
        }

        //interrupting a tween, otherwise the tween will override the stun
        if (_activeTween != null)
        {
            Go.removeTween(_activeTween);
            _activeTween = null;
        }

        // A repeat stun replaces the remaining time, so it can shorten as well as extend the stun.
        StunRemaining = duration;
        if (ReleaseConstraintsOnStun)
        {
            ReleaseConstraints();
        }
        if (State == NPCState.Stunned)
        {
            if (forceRetriggerStateChange)
            {
                OnStateChange();
            }
        }
        else
        {
            State = NPCState.Stunned;
        }
        return true;
    }

    void DestroyNPC()
    {
        Destroy(gameObject);
    }

    void OnStateChange()
    {
        // Runs for every real state change, and also when StunFor forces a retrigger; listeners
        // get NPCStateChangedEvent before any of the state-specific work below.
        StateBeginTime = Time.time;
        Events.SendEvent(new NPCStateChangedEvent(this));

        if (State == NPCState.Dead)
        {
            if (KillScoreEnabled)
            {
                Score.Grant(Score.GetComboValue(Combo, KillScore), transform.position);
            }
            if (CreatesCoinOnDeath)
            {
                // Spawns one physical coin from the Collectable/PhysicalCoin resource just above
                // the NPC, spread within CollectableSpawnRadius.
                EffectUtil.ExplodePrefabFromArea("Collectable/PhysicalCoin", 1, transform.position + Vector3.up, 0.1f, CollectableSpawnRadius, true, 5, 2);
            }

            DestroyNPC();
        }
        else if (State == NPCState.Dying)
        {
            // Stops all sound on the NPC and its children as soon as dying begins.
            AkGameObj[] akObjs = GetComponentsInChildren<AkGameObj>();
            for (int akInd = 0; akInd < akObjs.Length; akInd++)
                AkSoundEngine.StopAll(akObjs[akInd].gameObject);

            if (_activeTween != null)
            {
                Go.removeTween(_activeTween);
                _activeTween = null;
            }

            if (KillScoreEnabled && PlayerController.Instance != null)
            {
                // A kill made while the player is in the air takes the player's combo count for
                // the kill score and advances the player's combo.
                if (PlayerController.Instance.MoveState == PlayerMoveState.InAir)
                {
                    Combo = PlayerController.Instance.Combo;
                    PlayerController.Instance.ComboSingle();
                }
            }
        }
        
        // Leaving the stun cancels any remaining stun time; returning to a live state also adds a
        // short wait, restores the rigidbody and turns the body back upright.
        if (State != NPCState.Stunned)
        {
            StunRemaining = 0f;
            if (IsAlive && PreviousState == NPCState.Stunned)
            {
                WaitFor(WaitDurationAfterStun, true);
                ReapplyConstraints();
                if (FlipsWhenStunned)
                {
                    UnFlip();
                }
                if (ReleaseConstraintsOnStun)
                {
                    // Levels the facing to the horizontal plane, since the body was free to tumble
                    // while its constraints were released.
                    transform.rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(transform.forward, Vector3.up), Vector3.up);
                }
            }
        }
        else
        {
            if (FlipsWhenStunned)
            {
                // Entering stun re-arms the one-time reset in DoUpdate and flips with no timed
                // unflip; the flip is undone when the stun ends.
                _hasDoneStunTween = false;
                Flip(-1);
            }
        }
    }

    public void SetStunRotation(Quaternion stunRotation)
    {
        _stunRotation = stunRotation;
    }

    public void Flip(float duration = -1)
    {
        _isFlipped = true;
        var forward = transform.forward;
        forward.y = 0;
        // Computed once per flip: the horizontal facing turned 180° about the local x axis, so the
        // NPC ends upside down. Repeated flips reuse the stored rotation.
        if (_flippedRotation.w == 0f)
        {
            _flippedRotation = Quaternion.LookRotation(forward) * Quaternion.AngleAxis(-180f, Vector3.right);
        }
        // The rotation is applied through a lerp over ShortInteractionCooldown (0.15 s) rather
        // than set at once.
        LerpMotorModifier.ApplyTo(this.gameObject, _flippedRotation, ShortInteractionCooldown);
        if (duration > 0f)
        {
            // A positive duration schedules UnFlip; the default -1 leaves the NPC flipped until
            // something calls UnFlip.
            HelperFunctions.DelayAction(this, UnFlip, duration);
        }
    }

    public void UnFlip()
    {
        _isFlipped = false;
        if (_flippedRotation.w != 0)
        {
            // Turns the stored flipped rotation back by 180° about x, undoing Flip; an NPC that
            // was never flipped (w of 0) is left alone.
            LerpMotorModifier.ApplyTo(this.gameObject, _flippedRotation * Quaternion.AngleAxis(180f, Vector3.right), ShortInteractionCooldown);
            _flippedRotation.Set(0f, 0f, 0f, 0f);
        }
    }

    void OnTargetChange()
    {
        Events.SendEvent(new NPCTargetChangedEvent(this));
        // Gaining a target pauses the NPC for WaitDurationAfterAlert when WaitAfterAlert is set;
        // losing one does not.
        if (Target != null && WaitAfterAlert)
        {
            WaitFor(WaitDurationAfterAlert);
        }
    }

    void Awake()
    {
        // assume next frame will be within simulation range
        InVisualSimulationRange = true;
    }

    void Start()
    {
        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb != null)
        {
            // Read here, before any knockback zeroes drag, so RevertThrownState has the grounded
            // value to restore.
            _groundedDrag = rb.drag;
        }
        if (_dieOnTrigger)
        {
            SharedTrigger.Listen(this, () =>
            {
                // A trigger death can be made reward-free by dropping the pickup data before Die
                // reads it.
                if (_dontDispenseRewardIfKilledByTrigger)
                {
                    _pickupSpawnData = null;
                }
                Die(DeathType.Kicked, DamageType.Default);
            
            }, _deathTrigger);
        }

        Health = GetComponent<CharacterHealth>();
        ActiveMotor = GetComponent<NPCWaypointMotor>();
        // Handlers are bound to the local event bus only here in Start, so interaction events sent
        // before Start are not handled.
        Events.RegisterEventHandler<BonkInteractionEvent>(OnBonkInteraction);
        Events.RegisterEventHandler<BounceInteractionEvent>(OnBounceInteraction);
        Events.RegisterEventHandler<ThrowInteractionEvent>(OnThrowInteraction);
        Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);
        Events.RegisterEventHandler<DamageInteractionEvent>(OnDamageInteraction);
        Events.RegisterEventHandler<ExitBurrowInteractionEvent>(OnExitBurrowInteraction);
        this.EnsureComponent<BounceInteractionReceiver>().BouncesOnSwipe = this.BounceOnSwipe;

        // Simulation range is re-checked repeatedly through the delayed-work scheduler rather than
        // each frame.
        DelayedWork.AddRepeated(new DelayedWorkAction(this, CheckSimulationRange));
    }

    void CheckSimulationRange()
    {
        InVisualSimulationRange = HelperFunctions.ShouldVisuallySimulate(this);
    }

    void OnCollisionEnter(Collision collision)
    {
        // A thrown NPC first bonks what it hits; only if that bonk is accepted or silent does the
        // normal collision go through, followed by self-damage unless the player is holding it.
        if (Thrown)
        {
            var bonkResult = new BonkInteractionEvent(this);
            collision.transform.SendEvent(bonkResult);

            if (bonkResult.IsSilentOrAccepted)
            {
                var result = new CollisionInteractionEvent(this, collision);
                collision.transform.SendEvent(result);
                if (result.IsSilentOrAccepted)
                {
                    if (!PlayerController.IsHolding(transform))
                    {
                        Events.SendEvent(new DamageInteractionEvent(this, DamageType.Thrown, 1, DeathType.Damage, new Vector3(), 0f, false, EnemyType.Unknown));
                    }

                    // Landing and player-contact checks are shared with OnCollisionStay by calling
                    // it directly.
                    OnCollisionStay(collision);
                }
            }
        }
        else
        {
            var result = new CollisionInteractionEvent(this, collision);
            collision.transform.SendEvent(result);
            if (result.IsSilentOrAccepted)
            {
                OnCollisionStay(collision);
            }
        }
    }

    void OnCollisionStay(Collision collision)
    {
        if (collision.transform.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            // No damage or burrow feedback is applied to a dead player.
            if (PlayerController.Instance.IsDead)
                return;

            var npcDamage = GetComponent<ResponseKillsPlayerOnHitElement>();
            if (npcDamage != null)
                npcDamage.HandlePlayerCollision(PlayerController.Instance, collision.impulse.normalized);

            var burrowEffects = GetComponentInChildren<BurrowBumpEffects>();
            if (burrowEffects != null && PlayerController.Instance.IsBurrowing)
            {
                burrowEffects.DoCustomBurrowBumpFeedback(transform.position);
            }
        }

        //knocked back rigidbodies can fall off ledges
        //they aren't knocked back for a few frames
        if (!KnockedBack)
        {
            return;
        }

        // Contacts within 0.2 s of the knockback starting are ignored, so the surface the NPC was
        // launched from does not end the knockback at once.
        if (Time.time < LastKnockback + 0.2f)
        {
            return;
        }

        var contactPoint = collision.contacts[0];
        var normal = contactPoint.normal;
        // Turns the normal around when the contact's other collider belongs to this NPC, so the
        // check below reads the normal relative to this NPC.
        if (contactPoint.otherCollider.transform == transform || 
            contactPoint.otherCollider.transform.IsDeepChildOf(transform))
        {
            normal = -normal;
        }
        // The knockback ends only on a surface whose normal has a y of at least 0.25, which
        // excludes walls and ceilings.
        if (normal.y < KnockbackJumpHeight)
        {
            return;
        }

        // Landing clears the knockback, which also restores drag and clears Thrown through the
        // setter, and resets the juggle count.
        KnockedBack = false;
        StunCombo = 0;
        if (LookRotationIsHorizontal && !IsFlipped)
        {
            var forward = transform.forward;
            forward.y = 0;
            transform.rotation = Quaternion.LookRotation(forward);
        }
        Events.SendEvent(new NPCKnockbackImpactEvent(this));

        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb != null && !rb.isKinematic)
        {
            // A small hop of KnockbackJumpHeight, with spin removed, marks the landing.
            Jump(KnockbackJumpHeight);
            rb.angularVelocity = Vector3.zero;
        }
    }

    void DoUpdate(float deltaTime)
    {
        // Falling below the level's DeathY kills the NPC; Die ignores repeat calls once it is
        // dead.
        if (transform.position.y < GameConfiguration.Instance.ActiveLevelSettings.DeathY)
        {
            Die(DeathType.Fall, DamageType.Kicked);
        }
        if (ShouldSimulate)
        {
            // A target that was destroyed compares equal to null here; the state is cleared and
            // listeners are told once.
            if (_targetHasReference && _target == null)
            {
                _targetHasReference = false;
                _target = null;
                Events.SendEvent(new NPCTargetChangedEvent(this));
            }
            if (WaitRemaining > 0f)
            {
                WaitRemaining -= deltaTime;
                if (WaitRemaining <= 0f)
                {
                    // NPCFinishedWaitingEvent fires on the step the wait runs out, and the
                    // controllers take over on the next step.
                    Events.SendEvent(new NPCFinishedWaitingEvent(this));
                }
                else if (LockHorizontalVelocityWhileWaiting)
                {
                    Rigidbody rb = GetComponent<Rigidbody>();
                    // The horizontal velocity lock applies only to kinematic bodies that are not
                    // knocked back.
                    if (rb != null && rb.isKinematic && !KnockedBack)
                    {
                        var v = rb.velocity;
                        v.x = v.z = 0F;
                        rb.velocity = v;
                    }
                }
            }
            else if (ActiveController != null)
            {
                // The active controller takes priority; the passive one runs only when there is no
                // active controller.
                ActiveController.DoUpdate(deltaTime);
            }
            else if (PassiveController != null)
            {
                PassiveController.DoUpdate(deltaTime);
            }
        }
        else if (State == NPCState.Stunned)
        {
            Rigidbody rb = GetComponent<Rigidbody>();
            // A stunned NPC whose constraints stay in place slides to a halt horizontally, but
            // only once it is no longer knocked back and 0.1 s after the last knockback.
            if (!KnockedBack && !ReleaseConstraintsOnStun && rb != null && !rb.isKinematic && Time.time > LastKnockback + StunShakeTweenRadius)
            {
                var v = rb.velocity;
                v.x = v.z = 0F;
                rb.velocity = v;
            }
            if (StunRemaining > 0f)
            {
                StunRemaining -= deltaTime;
                if (StunRemaining <= 0f)
                {
                    if (PlayerController.IsHolding(transform) || KnockedBack)
                    {
                        // While the player holds the NPC or it is still flying, the stun is kept
                        // just above zero so it ends on the first step after it is released or
                        // lands.
                        StunRemaining = 0.001f;
                    }
                    else
                    {
                        // Ending the stun returns to the state held before it, which runs the
                        // after-stun wait and upright restore in OnStateChange.
                        State = PreviousState;
                    }
                }
                else if (!_hasDoneStunTween && StunRemaining < 0.5f && !KnockedBack && !PlayerController.IsHolding(transform))
                {
                    // The visual reset plays once, in the last 0.5 s of a stun that is running
                    // freely.
                    _hasDoneStunTween = true;
                    if (Visual != null)
                    {
                        Visual.TriggerReset();
                    }
                }
            }
        }
        if (Visual != null)
        {
            Visual.UpdateAnimSpeed();
        }
    }

    void FixedUpdate()
    {
        // Unity's Time.deltaTime returns the fixed step inside FixedUpdate, so DoUpdate's timers
        // and the knockback decay advance in physics steps.
        UpdateKnockback();
        DoUpdate(Time.deltaTime);
    }

    void UpdateKnockback()
    {
        if (Time.time < _knockbackEndTime && _knockbackDuration > 0f)
        {
            Vector3 awayFromSource = transform.position - _repelPosition;

            Rigidbody rb = GetComponent<Rigidbody>();

            // Speed falls linearly by the original speed divided by the duration per second, so it
            // reaches zero at the end time; a step where it is already non-positive leaves the
            // velocity as it is.
            _knockbackSpeed -= _knockbackSpeedOriginal * (1f / _knockbackDuration) * Time.deltaTime;
            if (_knockbackSpeed > 0f)
            {
                awayFromSource.Normalize();
                // A small downward component keeps the pushed NPC pressed toward the ground.
                awayFromSource.y = -0.1f;
                rb.velocity = awayFromSource * _knockbackSpeed;
                KnockedBack = true;
            }
        }
        // check to see if the knockbackEndTime is assigned as 0f after it has been used
        else if (_knockbackEndTime > 0f)
        {
            // The step after a timed knockback ends stops the body and clears KnockedBack; the end
            // time is zeroed so this runs once.
            Rigidbody rb = GetComponent<Rigidbody>();
            rb.velocity = Vector3.zero;
            KnockedBack = false;
            _knockbackEndTime = 0f;
        }
    }
}
