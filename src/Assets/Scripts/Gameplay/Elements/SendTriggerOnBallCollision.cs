/*
 * Each time a ball hit event reaches this element, sends the named shared trigger with this object
 * as source and a manual trigger type. It also draws that output link as a gizmo.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Events;
using Melbetix.Unity.Events;
using UnityEngine;

public class SendTriggerOnBallCollision : Element
{
	[SharedTrigger(VisualLinkType.Trigger, true)]
	public string TriggerToSend;

	// ----------------------------------
	// PRIVATE METHODS
	// ----------------------------------

	private void OnBallHitEvent(BallHitEvent e)
	{
		SharedTrigger.Send(this, TriggerToSend, this.gameObject, ClockworkTriggerType.Manual);
	}

	// ----------------------------------
	// MESSAGE REGISTRATION
	// ----------------------------------

	private void Start()
	{
		Events.RegisterEventHandler<BallHitEvent>(OnBallHitEvent);
	}

	private void OnDrawGizmos()
	{
		VisualLinkManager.DrawOutputTrigger(TriggerToSend, this);
	}
}
