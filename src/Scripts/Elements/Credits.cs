/*
 * Moves this object to MoveTarget over MoveDuration when MoveTrigger fires, then sends
 * CompleteTrigger. ResetTrigger tweens it back to the position recorded in Start over
 * ResetDuration, and finishing the reset starts the move again. Only one tween is tracked at a
 * time, because each move or reset cancels the current one first.
 */
using UnityEngine;
using Melbetix.Unity.Events;
using Melbetix.SuperLucky.EditorHelpers;

public class RollingCredits : Element 
{
	public Transform MoveTarget;
	public float MoveDuration = 20.0f;
	public float ResetDuration = 3.0f;

	[SharedTrigger( VisualLinkType.Trigger, false ), Tooltip("Used to trigger a movement.")]
	public string MoveTrigger;

	[SharedTrigger( VisualLinkType.Trigger, false ), Tooltip("Used to trigger a reset.")]
	public string ResetTrigger;

	[SharedTrigger( VisualLinkType.Trigger, true ), Tooltip("Sent when movement is complete.")]
	public string CompleteTrigger;

	Vector3 _initialPosition;
	GenericTween.TweenInstance _tween;

	void Start()
	{
		// Recorded before any tween runs, so reset always returns to the starting spot.
		_initialPosition = transform.position;
		Melbetix.Unity.Events.SharedTrigger.Listen( this, DoMove, MoveTrigger, -1f );
		Melbetix.Unity.Events.SharedTrigger.Listen( this, DoReset, ResetTrigger, -1f );
	}

	void OnMoveComplete()
	{
		Melbetix.Unity.Events.SharedTrigger.Send( this, CompleteTrigger, gameObject, ClockworkTriggerType.Manual );
	}

	void OnResetComplete()
	{
		// A finished reset rolls the credits again.
		DoMove();
	}

	void CancelTween()
	{
		if ( _tween != null ) 
		{
			// The old tween is flagged canceled before the new one replaces it in _tween.
			_tween.IsCanceled = true;
			_tween = null;
		}
	}

	void DoMove()
	{
		CancelTween();

		_tween = GenericTween.MoveTo( transform, MoveTarget.position, MoveDuration );
		_tween.OnComplete += OnMoveComplete;
	}

	void DoReset()
	{
		CancelTween();

		_tween = GenericTween.MoveTo( transform, _initialPosition, ResetDuration );
		_tween.OnComplete += OnResetComplete;
	}
}
