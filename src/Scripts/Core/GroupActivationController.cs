/*
 * Brings a list of GameObject groups on one at a time. Awake primes and deactivates every group
 * after the first, then registers CheckGroup as repeated delayed work. When the current group's
 * GroupActivationMember no longer counts as around, one activation is scheduled after
 * ActivationDelay. That activation enables the first listed group still around, or sends the
 * completion trigger when none remain.
 */
using UnityEngine;
using System.Collections.Generic;
using Melbetix.Unity.Events;

public class GroupActivationController : Element {
	[Melbetix.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
	public string TriggerToSendOnComplete;

	public bool IsComplete { get; private set; }

	public List<GameObject> Groups = new List<GameObject>();
	public float ActivationDelay = 1;

	GameObject _currentGroup;
	/// <summary>
	/// Set while a delayed ActivateFirstAvailable is pending, so repeated checks cannot queue a
	/// second one.
	/// </summary>
	bool _waitingToActivate = false;

	void Awake () {
		for (int i = 0; i < Groups.Count; i++) {
			var group = Groups[i];
			if (group != null) {
				if (i > 0) {
					group.SendMessage( "Prime", SendMessageOptions.DontRequireReceiver );
					group.SetActive( false );
				}

				HelperFunctions.EnsureComponent<DisableGroupWhenChildrenAreGone>( group );
			}
		}

		DelayedWork.AddRepeated( new DelayedWorkAction(this, CheckGroup), 3 );
	}

	void ActivateFirstAvailable () {
		if (IsComplete) { return; }
		_waitingToActivate = false;
		for (int i = 0; i < Groups.Count; i++) {
			var group = Groups[i];
			if (GroupActivationMember.IsAround( group )) {
				_currentGroup = group;
				group.SetActive( true );
				// Group 0 was never deactivated in Awake, so only later groups get the enable
				// effects.
				if (i > 0) {
					var member = group.GetComponent<GroupActivationMember>();
					if (member == null || member.PrimeAndPlayEffectOnEnable) {
						PlayEffectOnEnable.PrimeAndPlay( group );
						var delayedEffects = HelperFunctions.FindComponentsInChildren<PlayEffectBeforeEnable>( group.transform );
						for (int j = 0; j < delayedEffects.Count; j++) {
							var effect = delayedEffects[j];
							effect.gameObject.SetActive( false );
							effect.DoTheThing();
						}
					}
				}
				break;
			} else if (i == Groups.Count - 1) {
				IsComplete = true;
				SharedTrigger.Send( this, TriggerToSendOnComplete, gameObject, ClockworkTriggerType.Manual );
			}
		}
	}

	void CheckGroup () {
		// _currentGroup starts null, and IsAround(null) is false, so the first check schedules the
		// initial activation.
		if (!IsComplete && !_waitingToActivate && !GroupActivationMember.IsAround(_currentGroup)) {
			_waitingToActivate = true;
			HelperFunctions.DelayAction(this, ActivateFirstAvailable, ActivationDelay);
		}
	}

	void OnDrawGizmos () {
		VisualLinkManager.DrawOutputTrigger( TriggerToSendOnComplete, this );
	}
}
