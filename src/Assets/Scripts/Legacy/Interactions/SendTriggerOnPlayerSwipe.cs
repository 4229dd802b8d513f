/*
 * Listens for swipe interaction events on this Element. It answers each one by accepting the event
 * and sending the TriggerToSend shared trigger from this GameObject. With OnceOnly set, only the
 * first swipe does this.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Interactions;
using Melbetix.Unity.Events;
using System;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Interactions
{
	[AddComponentMenu("")]
	[Obsolete("Use SharedTriggerable instead")]
	public class SendTriggerOnPlayerSwipe : Element
	{
		public bool OnceOnly;
		bool _triggerFired;
		[SharedTrigger(VisualLinkType.Trigger, true)]
		public string TriggerToSend;

		void Start()
		{
			this.Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);
		}

		void OnSwipeInteraction(SwipeInteractionEvent e)
		{
			// Under OnceOnly, later swipes are not accepted either.
			if ((OnceOnly == true && _triggerFired == false) || (OnceOnly == false))
			{
				e.Accept();
				Melbetix.Unity.Events.SharedTrigger.Send(this, TriggerToSend, this.gameObject);
				_triggerFired = true;
			}
		}

		void OnDrawGizmos()
		{
			VisualLinkManager.DrawOutputTrigger(TriggerToSend, this);
		}
	}
}
