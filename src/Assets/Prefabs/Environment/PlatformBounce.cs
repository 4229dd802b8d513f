/*
 * A bounce pad that launches objects and players. Start registers handlers for collision, bonk and
 * jump-attempt events. Collision and bonk interactions both go through DoBounceInteraction. It
 * builds a BounceInteractionEvent and sends it back to the source. If the source accepts, it plays
 * the animation, sound and particles, briefly ignores collisions and sends the shared trigger. In
 * OnlyTriggersOnJump mode, a normal jump near the centre is cancelled and replaced by
 * BouncePlayer's forced launch. A stomping player is held in _controllerToBounce and retried from
 * Simulate; pausing clears that pending bounce.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;
using UnityEngine;
using Newtonsoft.Json;
using Melbetix;
using Melbetix.Unity;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Events;
using Melbetix.Unity.Physics;
using SCEPTER;
using System;
using System.Collections;
using System.Collections.Generic;

public class PlatformBounce : LT.Platform {

    /// <summary>
    /// Minimum seconds between jump-triggered bounces, compared against Time.time in BouncePlayer.
    /// </summary>
    private const float MinBounceDelay = 1f;
    /// <summary>
    /// Seconds that collisions between the bounced object and this platform stay ignored after an
    /// accepted bounce.
    /// </summary>
    private const float IgnoreCollisionDurationAfterBounce = 0.5f;

    public bool BounceWorldVertical;

    public float DefaultBounceHeight = 5;
    public float DefaultStrongBounceHeight = 8;
    public bool CenterBeforeBounce;
    public bool GrabBeforeBounce;
    public bool OverrideHorizontalVelocity = true;
    public bool UnidirectionalBounce = true;
    public Transform BounceTarget;
    public float DelayGravity = 0f;

    [Tooltip("Particle that is emitted when Lucky bounces on this.")]
    public ParticleSystem Particle;
    public ParticleSystem LowParticle;
    public Transform CenterAnchor;

    public bool OnlyTriggersOnJump;
    public bool ShouldOverrideBounceHeight;
    [Tooltip("If true, will destruct after being bounced upon. Uses SelfDestruct component if available")]
    [SerializeField] private bool _destroyOnBounce;
    private bool _destroying;

    public string ActionAnimationTrigger = "Action";
    public string LowActionAnimationTrigger = "LowAction";
    public string ResetAnimationTrigger = "Reset";
    public float ResetDelay = 1f;

    /// <summary>
    /// Horizontal radius around CenterPosition; it is compared squared, so the height difference
    /// never matters.
    /// </summary>
    public float MaximumJumpTriggerRadius = 1f;

    public float BounceHeightOverride = 7f;

    [SerializeField] private string _bounceSoundLow = "BounceBlock";
    [SerializeField] private string _bounceSoundHigh = "BounceBlock";

    private Animator _animator;
    /// <summary>
    /// Controller that tried to bounce while stomping; Simulate retries it every tick until it
    /// bounces or a pause clears it.
    /// </summary>
    private PlayerController _controllerToBounce;
    private float _lastBounce;

    /// <summary>
    /// Source objects already bounced this frame, so a second collision or bonk event from the same
    /// object in one frame is ignored.
    /// </summary>
    private readonly List<GameObject> _interactorsThisFrame = new List<GameObject>();

    [SerializeField, SharedTrigger(VisualLinkType.Trigger, true)] private string _triggerToSendOnBounce;

    #region Properties
    public Vector3 CenterPosition
    {
        get
        {
            if (CenterAnchor != null)
                return CenterAnchor.position;

            return transform.position;
        }
    }

    /// <summary>
    /// With ShouldOverrideBounceHeight set, this and StrongBounceHeight both return
    /// BounceHeightOverride, so an override of 7 makes weak and strong bounces equal.
    /// </summary>
    public float BounceHeight
    {
        get {
            if (ShouldOverrideBounceHeight) {
                return BounceHeightOverride;
            }
            return DefaultBounceHeight;
        }
    }

    public float StrongBounceHeight
    {
        get
        {
            if (ShouldOverrideBounceHeight)
            {
                return BounceHeightOverride;
            }
            return DefaultStrongBounceHeight;
        }
    }
    #endregion

    private void OnPlayerJump(PlayerControllerAttemptingJumpEvent e) {
        if (!OnlyTriggersOnJump){
            return;
        }
        if (e.AttemptedJumpTyped != PlayerJumpType.Normal)
        {
            return;
        }
        // Height is dropped, so a player at (0.6, 3, 0.6) above a centre at the origin has
        // sqrMagnitude 0.72, which is under 1 for the default radius, and bounces.
        var dist = (e.Controller.transform.position - CenterPosition);
        dist.y = 0f;

        if (dist.sqrMagnitude < MaximumJumpTriggerRadius * MaximumJumpTriggerRadius) {

            // Cancelling the normal jump lets the forced platform launch replace it.
            e.Cancel();
            BouncePlayer(e.Controller, true);

        }
    }

    private void OnNearbyPlayerJump(NearbyPlayerControllerAttemptingJumpEvent e) {
        // Every nearby jump attempt is cancelled, whatever OnlyTriggersOnJump says.
        e.Cancel();
    }

    /// <summary>
    /// A non-positive BounceHeight falls back to the player prefab's height. The vertical speed for
    /// that height is scaled by speedScalar. It aims at BounceTarget when one is set, otherwise it
    /// goes straight along transform.up.
    /// </summary>
    public Vector3 CalculateLaunchVelocity(Vector3 origin, float gravity, float speedScalar = 1f) {
        float bounceHeight = BounceHeight > 0f ? BounceHeight : PlayerController.PrefabReference.PlatformBounceHeight;
        float speed = Ballistics.CalculateVerticalSpeed(bounceHeight, gravity) * speedScalar;
        if (BounceTarget != null) {
            return Ballistics.CalculateLaunchVelocity(origin, BounceTarget.position, gravity, speed, 1000f, true);
        } else {
            return transform.up * speed;
        }
    }

    private IEnumerator CleanUpFrameInteractors() {
        // Waits for the end of the frame, so every interaction in the same frame sees the list
        // filled.
        yield return new WaitForEndOfFrame();
        _interactorsThisFrame.Clear();
    }

    private void DoBounceInteraction(InteractionEvent e) {
        if (!enabled) {
            return;
        }

        // The event is consumed even when it turns out to be a duplicate below.
        e.Consume();

        // for performance, start the coroutine then recheck the interactions this frame
        if (_interactorsThisFrame.Count == 0) {
            // Only the first interactor of a frame starts the cleanup; later ones only need the
            // duplicate check.
            StartCoroutine(CleanUpFrameInteractors());
        } else if (_interactorsThisFrame.Contains(e.SourceObject)) {
            return;
        }

        _interactorsThisFrame.Add(e.SourceObject);
        BounceInteractionEvent bounceEvent = null;

        // Height of the source above the platform. It is subtracted from the normal bounce height
        // only: height 5 with the object 1 unit up gives 4.
        float dy = e.SourceComponent.gameObject.transform.position.y - transform.position.y;

        if (BounceTarget != null) {
            // this is a pinball-like bounce
            float modifier = 1f;
            GravityModifier gm = e.SourceObject.GetComponent<GravityModifier>();
            if (gm) {
                // A GravityModifier scales the gravity used for aiming, so lighter-gravity objects
                // get a matching arc.
                modifier = gm.Modifier;
            }

            // The weight ratio becomes speedScalar. A source without a WeightClass is treated as
            // Medium.
            bounceEvent = new BounceInteractionEvent(this, CalculateLaunchVelocity(e.SourceComponent.transform.position, -Physics.gravity.y * modifier, Melbetix.SuperLucky.Interactions.WeightClassHelpers.GetWeightRatio(WeightClass.Get(e.SourceComponent, WeightClass.Value.Medium))), true, PlayerJumpType.PlatformBounce);
        } else {
            Vector3 direction;
            if (UnidirectionalBounce) {

                //this is a platform if you can only bounce on it in a single direction
                direction = BounceWorldVertical ? (Vector3.Dot(transform.up, Vector3.up) >= 0 ? Vector3.up : Vector3.down) : transform.up;

                if (GrabBeforeBounce) {
                    // Grab mode builds the event from the source component and broadcasts it, then
                    // returns. This skips SendBack, effects and self-destruction.
                    bounceEvent = new BounceInteractionEvent(e.SourceComponent, direction, BounceHeight - dy, StrongBounceHeight, OverrideHorizontalVelocity, PlayerJumpType.PlatformBounce, DelayGravity);
                    Events.SendEvent(bounceEvent);
                    return;
                }
                bounceEvent = new BounceInteractionEvent(this, direction, BounceHeight - dy, StrongBounceHeight, OverrideHorizontalVelocity, PlayerJumpType.PlatformBounce, DelayGravity);
            } else {
                //this is a bouncy block
                direction = (e.SourceObject.transform.position - transform.position).normalized;
                bounceEvent = new BounceInteractionEvent(this, direction, BounceHeight - dy, StrongBounceHeight, OverrideHorizontalVelocity,PlayerJumpType.PlatformBounce,DelayGravity);
            }

            if (CenterBeforeBounce) {
                // Snapping happens after the event is built, and the pinball path above never
                // snaps.
                e.SourceObject.transform.position = transform.position;
            }
        }

        // The source marks the event accepted, and may mark it a strong bounce, before the checks
        // below.
        e.SendBack(bounceEvent);

        if (bounceEvent.IsAccepted) {

            TriggerCycle(bounceEvent.AcceptedStrongBounce);

            if (Particle != null) {

                if (bounceEvent.AcceptedStrongBounce) {

                    if (Particle != null) {
                        Particle.Play();
                    }

                }
                else if (LowParticle != null) {

                    LowParticle.Play();

                }
            }

            // Collisions are ignored right away and restored by the delayed action after
            // IgnoreCollisionDurationAfterBounce.
            HelperFunctions.ToggleIgnoreCollision(e.SourceObject.transform, transform, true, true);

            HelperFunctions.DelayAction(this, () => {

                HelperFunctions.ToggleIgnoreCollision(e.SourceObject.transform, transform, false);

            }, IgnoreCollisionDurationAfterBounce);

            if (_triggerToSendOnBounce != null) {
                SharedTrigger.Send(this, _triggerToSendOnBounce, gameObject, ClockworkTriggerType.Manual);
            }
        }

        // Runs whether or not the bounce was accepted.
        if (_destroyOnBounce) {
            SelfDestruct();
        }
    }

    /// <summary>
    /// Enables a SelfDestruct component found from this object upward if one exists, otherwise
    /// destroys this object.
    /// </summary>
    private void SelfDestruct() {
        _destroying = true;
        SelfDestruct sd = HelperFunctions.FindComponentUpwards<SelfDestruct>(gameObject);
        if (sd != null) {
            sd.enabled = true;
        }
        else {
            Destroy(gameObject);
        }
    }

    private void OnCollisionInteraction(CollisionInteractionEvent e) {
        DoBounceInteraction(e);
    }

    private void OnBonkInteraction(BonkInteractionEvent e) {
        DoBounceInteraction(e);
    }

    /// <summary>
    /// The strong flag picks the trigger, but only ActionAnimationTrigger is checked for being
    /// empty.
    /// </summary>
    private void TriggerAction(bool strongBounce=false) {
        if (_animator == null) {
            return;
        }
        if (string.IsNullOrEmpty(ActionAnimationTrigger)) {
            return;
        }

        if (strongBounce)
        {
            _animator.SetTrigger(ActionAnimationTrigger);
        }
        else
        {
            _animator.SetTrigger(LowActionAnimationTrigger);
        }
    }

    private void TriggerReset() {
        if (_animator == null) {
            return;
        }
        if (string.IsNullOrEmpty(ResetAnimationTrigger)) {
            return;
        }

        _animator.SetTrigger(ResetAnimationTrigger);
    }

    /// <summary>
    /// Plays the action animation, schedules the reset after ResetDelay, and posts the high or low
    /// sound on this transform.
    /// </summary>
    public void TriggerCycle(bool strongBounce=false) {
        TriggerAction(strongBounce);
        HelperFunctions.DelayAction(this, TriggerReset, delay: ResetDelay);

        MelbetixAudio.PostEventAttached(strongBounce ? _bounceSoundHigh : _bounceSoundLow,transform,null);
    }

    private void BouncePlayer(PlayerController controller, bool strongBounce=false) {
        // Nothing happens while paused or within MinBounceDelay of the last bounce.
        if (!Paused && Time.time > _lastBounce + MinBounceDelay) {
            if (Particle != null) {
                // The particle plays even when a stomping player is only deferred.
                Particle.Play();
            }
            if (controller.ActionState != PlayerActionState.Stomping) {
                _lastBounce = Time.time;
                _controllerToBounce = null;
                // Launch velocity is clamped between the helper's minimum and maximum launch
                // speeds.
                controller.ForceJumpWithVelocity((HelperFunctions.CalculateLaunchVelocity(this, controller.transform.position, true, HelperFunctions.MinLaunchSpeed, HelperFunctions.MaxLaunchSpeed)), PlayerJumpType.PlatformBounce);

                TriggerCycle(strongBounce);
            } else {
                // A deferred bounce leaves _lastBounce unchanged, so the retry from Simulate is
                // not blocked by the delay.
                _controllerToBounce = controller;
            }
        }
    }

    private void OnPlayerTrigger(PlayerTriggerEvent e) {
    }

    protected override void Simulate(float deltaTime) {
        if (_controllerToBounce != null) {
            // Retries use the default weak bounce.
            BouncePlayer(_controllerToBounce);
        }
    }

    protected override void OnPauseChange(bool state) {
        base.OnPauseChange(state);

        if (state) {
            // Entering pause drops the pending bounce, so it does not fire on resume.
            _controllerToBounce = null;
        }
    }

    protected override void Start() {
        base.Start();
        Events.RegisterEventHandler<CollisionInteractionEvent>(OnCollisionInteraction);
        Events.RegisterEventHandler<BonkInteractionEvent>(OnBonkInteraction);
        Events.RegisterEventHandler<PlayerControllerAttemptingJumpEvent>(OnPlayerJump);
        Events.RegisterEventHandler<NearbyPlayerControllerAttemptingJumpEvent>(OnNearbyPlayerJump);
        // The animator is searched in children, and every animation call is skipped when none is
        // found.
        _animator = this.FindComponentInChildren<Animator>();
    }

    /// <summary>
    /// Previews the arc in 0.1 s steps, with 15 steps plus ten for each second of DelayGravity.
    /// BounceHeight is used directly as the starting speed, and horizontal speed is capped at 10.
    /// </summary>
    private void OnDrawGizmos() {
        Gizmos.color = Color.cyan;
        Vector3 pos = transform.position;
        Vector3 next = pos;
        Vector3 v = (transform.up.normalized * BounceHeight);
        Vector3 velocity = v;
        float maxHorizontalSpeed = 10;

        for (int i = 0; i < 15f + DelayGravity * 10; i++) {
            // With DelayGravity 0.5 there are 20 steps, and gravity starts at the sixth.
            if (0.1f * i >= DelayGravity) {
                velocity += Vector3.down * 9.8f * 0.1f;
            }

            float y = velocity.y;
            velocity.y = 0;
            velocity = Vector3.ClampMagnitude(velocity, maxHorizontalSpeed);
            velocity.y = y;
            next = pos + velocity * 0.1f;

            Gizmos.DrawLine(pos, next);
            pos = next;
        }
    }
}
