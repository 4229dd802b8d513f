/*
 * Rotates this object's transform in fixed steps with tweens, each step set off by a clock tick, a
 * melee player collision, a player trigger event, or a shared trigger broadcast under the same
 * SharedName. Trigger applies the enabled and cooldown checks, may rebroadcast the trigger
 * globally, then runs ReallyTrigger at once or after TriggerDelay. ReallyTrigger counts steps and,
 * once ResetAfterMajorTicks is reached, calls Reset to tween back to the rotation captured in
 * Start instead of stepping. Start must run before any trigger, because it captures the initial
 * rotation, primes the cooldown and registers the event handlers.
 */
using System;
using UnityEngine;
using Melbetix.Unity;
using Melbetix.SuperLucky.Gameplay.Player;
using LT;
using Melbetix.Unity.Events;
using Melbetix;
using Melbetix.Unity.Debug;
/// <summary>
/// Platform which is sheduled to spin on some interval.
/// </summary>
public class ClockworkPlatform : ClockworkReceiver
{
	#region PublicMembers
	[Tooltip("How many degrees to rotate per triggered movement.")]
	public float RotationPerMajorTick = 45f;
    [Tooltip("How long, in ticks, it'll take to complete RotationPerMajorTick.")]
	public float RotationDuration = 1f;
	[Tooltip("1 or 0. A '1' indicates rotation on that axis.")]
	public Vector3 RotationAxis = Vector3.forward;
	/// <summary>
	/// Selects the trigger source: DoMajorTick, OnPlayerCollision and OnPlayerTrigger each act only
	/// when this matches their source, and shared triggers must match it too.
	/// </summary>
	public ClockworkTriggerType ActivationType = ClockworkTriggerType.Tick;
	public float TriggerDelay;
	public float TriggerCooldown;
	public float ResetDelay;
	public string SharedName;
	public string BeginMoveEffect;
	public string BeginResetEffect;
	public string EndResetEffect;
	public bool DoWarning;
	public bool ResetConsumesTrigger = true;
	public float WarningDuration = 0.35f;
	public int ResetAfterMajorTicks;
	public float WarningRotation = 8f;
	/// <summary>
	/// Negative means unlimited, zero blocks further steps and resets, and a positive value counts
	/// down once per accepted trigger, so 3 allows three.
	/// </summary>
	public int TriggersRemaining = -1;
	#endregion
	#region PrivateMembers
	Quaternion _initialRotation;
	/// <summary>
	/// Logical end rotation of all steps so far; RotateBy builds on it rather than on
	/// transform.rotation, so a trigger that arrives mid-tween still lands on an exact multiple of
	/// RotationPerMajorTick.
	/// </summary>
	Quaternion _targetRotation = Quaternion.identity;
	int _majorTick;
	float _lastTrigger;
	#endregion

	/// <summary>
	/// True from scheduling a delayed reset until Reset runs; Trigger and ReallyTrigger ignore all
	/// input meanwhile.
	/// </summary>
	public bool Resetting { get; private set; }

    /// <summary>
    /// Handler for the completed tween chain; Reset's RotateTo call passes playEndEffect as true,
    /// so the end-of-reset effect plays here.
    /// </summary>
    private void OnMovementTweenComplete(AbstractGoTween tween)
    {
		if (HelperFunctions.ShouldVisuallySimulate(this))
			EffectUtil.PlayEffect(this, EndResetEffect);
    }

    public void Reset()
    {
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }

		// Cleared first so that triggers are accepted again once the object is back at its initial
		// rotation.
		Resetting = false;

		// Send target value immediately.
		_targetRotation = _initialRotation;

		_targetRotation = _initialRotation;
		_majorTick = 0;

		// OnEndReset is sent after RotationDuration, while OnBeginReset and the begin effect go
		// out at once.
		RotateTo(_targetRotation, true);
		HelperFunctions.DelayAction(this, () => Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnEndReset)), RotationDuration);
		if (HelperFunctions.ShouldVisuallySimulate(this))
			EffectUtil.PlayEffect(this, BeginResetEffect);
		Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnBeginReset));
    }

	/// <summary>
	/// Tweens to an absolute rotation, with an optional back-swing first; the chain removes itself
	/// once it completes.
	/// </summary>
	private void RotateTo( Quaternion targetRotation, bool playEndEffect = false )
	{
		GoTweenChain chain = new GoTweenChain();
		chain.autoRemoveOnComplete = true;

		// Bump towards the direction of movement.
		if( DoWarning )
		{
            // A negative maxDegreesDelta makes RotateTowards turn away from the target, so this is
            // a back-swing of WarningRotation degrees before the move.
            Quaternion rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, -WarningRotation);
			GoTween warningTween = new GoTween( transform, WarningDuration, new GoTweenConfig().rotation(rotation, false).setEaseType( GoEaseType.SineOut ) );
			chain.append(warningTween);
		}

		// Move.
		GoTweenConfig tweenConfig = new GoTweenConfig()
										.rotation(targetRotation, false)
										.setEaseType( GoEaseType.SineOut );

		GoTween tween = new GoTween( transform, RotationDuration, tweenConfig );
		chain.append(tween);

		chain.play();

		if( playEndEffect )
			chain.setOnCompleteHandler(OnMovementTweenComplete);
	}

	/// <summary>
	/// Tweens by a relative angle about RotationAxis in local space (right-multiplied), starting
	/// from _targetRotation, and advances _targetRotation by the same angle.
	/// </summary>
	private void RotateBy( float rotation, bool playEndEffect = false )
	{
		GoTweenChain chain = new GoTweenChain();
		chain.autoRemoveOnComplete = true;

		// Bump towards the direction of movement.
		if( DoWarning )
		{
            // Back-swing of WarningRotation degrees against the direction of rotation, measured
            // from the logical rotation.
            Quaternion warningTarget = _targetRotation * Quaternion.AngleAxis(-WarningRotation, RotationAxis);
            GoTween warningTween = new GoTween(transform, WarningDuration, new GoTweenConfig().rotation(warningTarget, false).setEaseType(GoEaseType.SineOut));
			chain.append(warningTween);
		}

		// Large rotations are split into two tweens.
		if( rotation >= 180f )
		{
			// Splitting keeps each leg below 180 degrees for angles under 360: for example, 270
			// becomes a linear leg to 135 followed by an eased leg to 270, each taking half of
			// RotationDuration.
			float frac = rotation / 2f;
            Quaternion rotationFrac = _targetRotation * Quaternion.AngleAxis(frac, RotationAxis);
            Quaternion rotationFull = _targetRotation * Quaternion.AngleAxis(rotation, RotationAxis);
            float duration = RotationDuration / 2f;
            GoTween tween = new GoTween(transform, duration, new GoTweenConfig().rotation(rotationFrac, false).setEaseType(GoEaseType.Linear));
			chain.append(tween);
			tween = new GoTween( transform, duration, new GoTweenConfig()
				.rotation( rotationFull, false )
				.setEaseType( GoEaseType.SineOut ) );
			chain.append( tween );
		}
		else
		{
			// Normal jerk.
			Quaternion targetRotation = _targetRotation * Quaternion.AngleAxis(rotation, RotationAxis);
            GoTween tween = new GoTween(transform, RotationDuration, new GoTweenConfig().rotation(targetRotation, false).setEaseType(GoEaseType.SineOut));
			chain.append( tween );
		}

		chain.play();
        // Updated right after the chain starts, so the next step is computed from where this one
        // will end.
        _targetRotation = _targetRotation * Quaternion.AngleAxis(rotation, RotationAxis);

		if( playEndEffect )
			chain.setOnCompleteHandler(OnMovementTweenComplete);
	}

	/// <summary>
	/// Performs one step or a reset once any delay has passed, re-checking the state that may have
	/// changed during TriggerDelay.
	/// </summary>
	private void ReallyTrigger()
	{
		if (Resetting)
			return;

		if (TriggersRemaining == 0)
			return;

		if (!gameObject.activeInHierarchy)
			return;

		// Can only be used so many times?
		if (TriggersRemaining > 0)
			TriggersRemaining--;

		// Are we resetting after so many jerks?
		_majorTick++;
		// With ResetAfterMajorTicks at 4, triggers 1 to 3 rotate and the fourth resets, then the
		// count starts again from 0.
		if (ResetAfterMajorTicks > 0 && _majorTick >= ResetAfterMajorTicks)
		{
			// IT'S A RESET!
			_majorTick = 0;

			// Delayed reset.
			if (ResetDelay > 0f)
			{
				// Blocks further triggers until the delayed Reset clears the flag.
				Resetting = true;
				StopAllCoroutines();
				HelperFunctions.DelayAction(this, Reset, ResetDelay);
				// When false, this trigger also performs its normal step now, and the reset
				// follows ResetDelay later.
				if (ResetConsumesTrigger)
					return;
			}
			// Just Reset directly.
			else
			{
                Reset();
				return;
			}
		}

		// Rotate around.
		RotateBy( RotationPerMajorTick );
		if (HelperFunctions.ShouldVisuallySimulate(this))
			EffectUtil.PlayEffect( this, BeginMoveEffect );
		Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnBeginMovement));
		Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnBeginMovementRotation));

		// The end events are timed by RotationDuration.
		HelperFunctions.DelayAction(this, () =>
		{
			Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnEndMovement));
			Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnEndMovementRotation));
		}, RotationDuration);
	}

	/// <summary>
	/// Triggers a rotation jerk (or reset... sorry :) ).
	/// </summary>
	/// <param name="ignoreCooldown">If true, ignores the platform's TriggerCooldown.</param>
	public void Trigger( bool ignoreCooldown, bool share = true )
	{
		// Can't hear you...
		if ( Resetting )
			return;

		if( !enabled )
			return;

		// Tick triggers bypass this; with a TriggerCooldown of 2 and a last trigger at time 10,
		// triggers are dropped until time 12.
		if( !ignoreCooldown && Time.time < _lastTrigger + TriggerCooldown )
			return;

		// The cooldown is stamped when a trigger is accepted, not when the delayed step runs.
		_lastTrigger = Time.time;
		// Rebroadcasts so that other platforms with the same SharedName and ActivationType step as
		// well.
		if( share && !string.IsNullOrEmpty( SharedName ) )
			GlobalEvents.Node.SendEvent( new SharedClockworkTriggerEvent(ActivationType, SharedName));

		if( TriggerDelay > 0f )
			HelperFunctions.DelayAction( this, ReallyTrigger, TriggerDelay );
		else
			ReallyTrigger();
	}

	void OnSharedTrigger( SharedClockworkTriggerEvent t )
	{
		// Activation type must match.
		if( t.Type != ActivationType )
			return;

		// Activation id must match.
		if( string.IsNullOrEmpty(SharedName) || !SharedName.Equals(t.SharedName, StringComparison.OrdinalIgnoreCase))
			return;

		// Passes share as false so receivers don't rebroadcast the event and echo it back and
		// forth.
		Trigger( false, false );
	}

	void OnPlayerCollision(PlayerCollisionEvent e)
	{
		if (e.CollisionType != PlayerCollisionType.Melee)
			return;

		if (ActivationType != ClockworkTriggerType.PlayerCollision)
			return;

		Trigger(false, true);
	}

	void OnPlayerTrigger(PlayerTriggerEvent e)
	{
		if (e.IsTailSwipe)
			return;

		if (ActivationType != ClockworkTriggerType.PlayerTrigger)
			return;

		Trigger(false, true);
	}

	#region Element

	/// <summary>
	/// Override of the base class's major-tick hook; ticks ignore the cooldown so that no scheduled
	/// step is dropped.
	/// </summary>
	protected override void DoMajorTick()
	{
		if (ActivationType == ClockworkTriggerType.Tick)
			Trigger( true, true );
	}

    protected virtual void Awake()
    {
		LT.Platform.EnsureRigidbody(this);
    }

	protected override void Start()
	{
		base.Start();

		// Backdates the last trigger so a trigger at time 0 already passes the cooldown check.
		if( TriggerCooldown > 0f )
			_lastTrigger = -TriggerCooldown;

		_targetRotation = _initialRotation = transform.rotation;

		Events.RegisterEventHandler<PlayerCollisionEvent>( OnPlayerCollision );
		Events.RegisterEventHandler<PlayerTriggerEvent>(OnPlayerTrigger);
		Events.RegisterEventHandler<SharedClockworkTriggerEvent>( OnSharedTrigger );

		GlobalEvents.Node.RegisterEventHandler<SharedClockworkTriggerEvent>(OnSharedTrigger);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// The global handler is removed only while the global event node still exists.
		if (GlobalEvents.HasInstance)
		{
			GlobalEvents.Node.RemoveEventHandler<SharedClockworkTriggerEvent>(OnSharedTrigger);
		}
	}

	protected virtual void OnDrawGizmos()
	{
		VisualLinkManager.DrawInputTrigger( SharedName, this );
	}

	#endregion
}
