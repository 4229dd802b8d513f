/*
 * A scene object that plays an animation, an effect and a sound when the player touches it, and
 * later returns to a ready state. It can be set off by entering its trigger, coming within a set
 * distance, colliding, swiping, hitting it with a ball or burrowing. Every path runs through
 * TryTrigger, which checks Ready and the remaining trigger count, calls Trigger to apply the
 * visuals, and usually schedules Reset after ResetDuration. Ready, _lastTrigger and the three
 * scheduled-reset fields are shared by all handlers and must stay consistent, since ScheduleReset
 * refuses to queue a second reset. Start registers the handlers and is the first place Ready
 * becomes true, so nothing fires before it runs.
 */
using UnityEngine;
using Melbetix.Unity.Events;
using Melbetix.Events;
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Gameplay.Pickups;
using Melbetix.SuperLucky.Interactions;
using Melbetix.SuperLucky.Telemetry;
using Melbetix.Unity.Audio;
using System.Collections.Generic;
using Melbetix.Unity.Debug;

public class GenericAnimEffectInteractable : TriggerOnPlayerTrigger
{
    public const float StompEffectRange = 4f;

    public GameObject EffectToEnable;
    [SerializeField]
    private string _effectToPlay;
    public string TriggerSound;
    public string ResetSound;
    public float ResetDuration = 4.0f;
    public Animator _animator;
    public bool useBool;
    /// <summary>
    /// A negative value allows unlimited triggers, zero blocks triggering, and a positive value
    /// counts down once per successful trigger; for example, 2 allows two triggers and then stays
    /// at 0.
    /// </summary>
    public int MaximumTriggers = -1;
    public string AnimationTrigger = "Action";   // Default animator track trigger
    public string ResetTrigger = "Reset";        // Default reset trigger
    public bool LookTargetIsCamera;
    public LookAtTarget LookTargetSetter;
    public bool KeepsLookTargetOnReset;
    public bool SpawnsShimmer = false;
    public bool WaitsForTriggerExitToReset = false;
    public bool TriggerOnEnable = false;
    /// <summary>
    /// While this is set, Trigger only updates the look target and leaves Ready true. The next
    /// Reset clears the flag without playing any reset visuals.
    /// </summary>
    public bool SkipEffectsOnInitialTrigger = false;
    public bool ActsAsGroupActivationMember = true;
    [Tooltip("Respects both TriggerCooldown and ResetDuration")]
    [SerializeField]
    private bool _triggerOnSwipe = false;
    [Tooltip("Does NOT respect TriggerCooldown! Only ResetDuration")]
    [SerializeField]
    private bool _triggerOnCollide = true;
    [SerializeField]
    private bool _triggerOnBallHit = true;
    [SerializeField]
    private bool _triggerOnBurrowInteract = false;
    public bool UseProximityInsteadOfTrigger = false;
    public float TriggerProximity = 2f;
    public float TriggerCooldown = 1f;

    private float _lastTrigger;
    private bool _isPlayerInProximity;
    /// <summary>
    /// Starting at -100 lets the first proximity change pass the cooldown check at once.
    /// </summary>
    private float _lastProximityChange = -100f;
    private bool _isResetScheduled;
    /// <summary>
    /// Holds -1 when no reset is pending, otherwise the delay of the pending reset, so the reset
    /// can be restarted with the same length.
    /// </summary>
    private float _scheduledResetDelay = -1f;
    private Coroutine _scheduledResetCoroutine;

    /// <summary>
    /// Stays false until Start has registered the handlers, so earlier triggers are refused.
    /// </summary>
    public bool Ready { get; private set; }


    private void DoProximityCheck ()
    {
        if (!UseProximityInsteadOfTrigger || PlayerController.Instance == null) return;

        // Squared distances are compared, so a TriggerProximity of 2 means a sqrMagnitude below 4.
        // A disabled component always counts as out of range, which leads to a Reset.
        bool isInProximity = enabled
            && (PlayerController.Instance.transform.position - transform. position).sqrMagnitude <
                TriggerProximity * TriggerProximity;
        // The state flips only when it differs and TriggerCooldown has passed since the last flip,
        // so a player hovering at the edge cannot toggle it on every check.
        if (isInProximity != _isPlayerInProximity &&
            Time.time > _lastProximityChange + TriggerCooldown)
        {
            _isPlayerInProximity = isInProximity;
            _lastProximityChange = Time.time;
            // In proximity mode TryTrigger schedules no reset, so moving out of range is the only
            // route back to Ready.
            if (_isPlayerInProximity) TryTrigger (PlayerController.Instance.transform);
            else Reset ();
        }
    }


    private void Reset ()
    {
        // Reset is also the callback of a scheduled reset, so clearing the bookkeeping here lets a
        // later ScheduleReset succeed. No coroutine cancel is requested.
        ClearScheduledReset ();
        Ready = true;

        if (SkipEffectsOnInitialTrigger) {
            SkipEffectsOnInitialTrigger = false;
            return;
        }

        if (EffectToEnable != null)
            EffectToEnable.SetActive (false);

        if (_animator != null && !string.IsNullOrEmpty(ResetTrigger))
        {
            if (useBool)
                _animator.SetBool (AnimationTrigger, false);
            else _animator.SetTrigger (ResetTrigger);
        }

        if (!string.IsNullOrEmpty(ResetSound))
            MelbetixAudio.PostEventAttached(ResetSound, transform);

        if (!KeepsLookTargetOnReset && LookTargetSetter != null)
            LookTargetSetter.LookTarget = null;
    }


    // HACK FOR WALLMOSS (Collider Version)
    private void ScheduleReset (float delay)
    {
        // Only one reset can be pending. A second request logs an error and is dropped, so a
        // caller that wants a new delay must clear the pending one first.
        if (_isResetScheduled) {
            DebugMelbetix.LogError ("Trying to ScheduleReset() when _isResetScheduled is already set", this);
            return;
        }
        _isResetScheduled = true;
        _scheduledResetDelay = delay;
        _scheduledResetCoroutine = StaticCoroutine.Do (Reset, delay);
    }


    // HACK FOR WALLMOSS (Collider Version)
    private void ClearScheduledReset (bool cancelCoroutine = false)
    {
        _isResetScheduled = false;
        if (cancelCoroutine) StaticCoroutine.Cancel (_scheduledResetCoroutine);
        _scheduledResetCoroutine = null;
        _scheduledResetDelay = -1f;
    }


    private void OnBallHit (BallHitEvent e)
    {
        if (TryTrigger (e.Ball))
        {
            var telemetry = new TelemetryClientWrapper.ObjectInteractionEvent();
            telemetry.SetValues ("Ball Hit Interaction: ", "GO: " + gameObject.name +
                                " Parent GO: " + (transform.parent != null ? transform.parent.name : "No parent"));
            TelemetryClientWrapper.FireEvent (telemetry);
        }
    }


    private void OnSwipeInteraction (SwipeInteractionEvent e)
    {
        // Cooldown to ignore the second swipe in a double swipe
        if (Time.time < _lastTrigger + TriggerCooldown) return;

        // The cooldown is stamped and the event accepted even if TryTrigger then fails, so a swipe
        // on an object that is not ready still starts the cooldown.
        _lastTrigger = Time.time;
        e.Accept();

        if (TryTrigger (PlayerController.Instance.transform))
        {
            var telemetry = new TelemetryClientWrapper.ObjectInteractionEvent();
            telemetry.SetValues ("Tailswipe Interaction: ", "GO: " + gameObject.name +
                                " Parent GO: " + (transform.parent != null ? transform.parent.name : "No parent"));
            TelemetryClientWrapper.FireEvent (telemetry);

            // The push-back reaction is set only when the object actually triggered.
            e.SwipeResultReaction = SwipeResultReaction.PushBackLight;
        }
    }


    private void Trigger (Transform source)
    {
        _lastTrigger = Time.time;
        if (LookTargetSetter != null) {
            if (LookTargetIsCamera) {
                if (Camera.main != null) LookTargetSetter.LookTarget = Camera.main.transform;
            } else if (source != null) LookTargetSetter.LookTarget = source;
        }

        // This returns before Ready is cleared, so the object stays ready after this first
        // trigger.
        if (SkipEffectsOnInitialTrigger) {
            return;
        }

        if (ActsAsGroupActivationMember)
            GroupActivationMember.Remove (this);

        if (SpawnsShimmer)
        {
            // Clearing the flag first means the shimmer spawns at most once over the object's
            // life.
            SpawnsShimmer = false;
            WorldPickup.CreateShimmerFlyoff (transform.position);
        }

        Ready = false;

        if (EffectToEnable != null)
            EffectToEnable.SetActive(true);

        if (!string.IsNullOrEmpty(_effectToPlay))
        {
            EffectUtil.PlayEffect (this, _effectToPlay, false, false);
        }

        // Any Reset trigger still set and not yet consumed is cleared first. Otherwise the
        // animator could play the reset right after the action.
        if (_animator != null && !string.IsNullOrEmpty(AnimationTrigger))
        {
            // Note: Usessettrigger because it wont to call the reset in time
            if (!string.IsNullOrEmpty (ResetTrigger) && !useBool) _animator.ResetTrigger (ResetTrigger);
            if (useBool)
                _animator.SetBool (AnimationTrigger, true);
            else _animator.SetTrigger (AnimationTrigger);
        }

        if (!string.IsNullOrEmpty(TriggerSound))
            MelbetixAudio.PostEventAttached(TriggerSound, transform);
    }


    private bool TryTrigger (Transform source, bool attemptResetScheduleHack = false)
    {
        // Hack for walmoss
        if (attemptResetScheduleHack && !Ready && _isResetScheduled) {
            // This restarts a pending reset instead of triggering. For example, with a
            // ResetDuration of 4, a downward collision 3s after the trigger cancels the reset and
            // starts a new 4s one, so the reset lands 7s after the trigger. It returns false, so
            // no telemetry is sent.
            float previousResetDelay = _scheduledResetDelay;
            ClearScheduledReset (true);
            ScheduleReset (previousResetDelay);
            return false;
        }

        // The count check happens before the decrement, so a value of 1 allows exactly one more
        // trigger.
        if (Ready && MaximumTriggers != 0)
        {
            Trigger(source);
            if (MaximumTriggers > 0) MaximumTriggers--;
            // A reset is scheduled here only when neither the trigger exit nor proximity controls
            // resetting.
            if (!WaitsForTriggerExitToReset && !UseProximityInsteadOfTrigger)
                ScheduleReset (ResetDuration);
            return true;
        }
        return false;
    }


    private void TryExit()
    {
        if (WaitsForTriggerExitToReset)
        {
            // Only the rest of ResetDuration is waited. For example, with a trigger at t=10 and a
            // ResetDuration of 4, an exit at t=11.5 schedules 2.5s, while an exit at t=15 resets
            // at once.
            if (Time.time < _lastTrigger + ResetDuration)
                ScheduleReset (_lastTrigger + ResetDuration - Time.time);
            else Reset();
        }
    }


    protected override void OnPlayerExit(PlayerController player)
    {
        // In proximity mode, DoProximityCheck handles leaving instead.
        if (UseProximityInsteadOfTrigger) return;
        TryExit ();
    }


    // HACK FOR WALLMOSS (Collider Version)
    private bool OnPlayerCollisionShouldAttemptResetScheduleHack (PlayerCollisionEvent e)
    {
        if (Ready) return false;
        // Only a collision whose reported movement is straight down, made while the object is not
        // ready, restarts the pending reset.
        if (e.HasMoveDirection && e.MoveDirection == Vector3.down) return true;
        return false;
    }


    private void OnPlayerCollision(PlayerCollisionEvent e)
    {
        // In proximity mode, collisions are ignored entirely, including the reset restart.
        if (UseProximityInsteadOfTrigger) return;

        // HACK FOR WALLMOSS (Collider Version)
        bool attemptResetScheduleHack = OnPlayerCollisionShouldAttemptResetScheduleHack (e);

        if (TryTrigger (e.Controller.transform, attemptResetScheduleHack))
        {
            var telemetry = new TelemetryClientWrapper.ObjectInteractionEvent();

            telemetry.SetValues ("Collision Interaction: ", "GO: " + gameObject.name +
                " Parent GO: " + (transform.parent != null ? transform.parent.name : "No parent"));

            TelemetryClientWrapper.FireEvent (telemetry);
        }
    }


    protected override void OnPlayerEnter(PlayerController player)
    {
        if (UseProximityInsteadOfTrigger) return;
        TryTrigger (player.transform);
    }

    private void OnBurrowInteraction(BurrowInteractionEvent e)
    {
        if (TryTrigger(PlayerController.Instance.transform))
        {
            var telemetry = new TelemetryClientWrapper.ObjectInteractionEvent();
            telemetry.SetValues("Burrow Interaction: ", "GO: " + gameObject.name +
                " Parent GO: " + (transform.parent != null ? transform.parent.name : "No parent"));
            TelemetryClientWrapper.FireEvent(telemetry);
        }
    }

    private System.Collections.IEnumerator Start()
    {
        // If no animator is assigned, one is searched for among the children; it may still be
        // null, and every animator use checks for that.
        if (_animator == null) _animator = HelperFunctions.FindComponentInChildren<Animator>(this);
        if (UseProximityInsteadOfTrigger) DelayedWork.AddRepeated (new DelayedWorkAction (this, DoProximityCheck, null), 10);
        if (_triggerOnCollide) Events.RegisterEventHandler<PlayerCollisionEvent>(OnPlayerCollision);
        if (_triggerOnBallHit) Events.RegisterEventHandler<BallHitEvent>(OnBallHit);
        if (_triggerOnSwipe) Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);

        if (_triggerOnBurrowInteract) Events.RegisterEventHandler<BurrowInteractionEvent>(OnBurrowInteraction);
        // Ready is set only after all handlers are registered, which opens the object to triggers.
        Ready = true;

        // The loop waits one frame at a time until the player exists, then triggers once.
        if (TriggerOnEnable) {
            while (PlayerController.Instance == null) yield return null;
            TryTrigger (PlayerController.Instance.transform);
        }
    }
}
