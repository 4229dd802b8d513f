/*
 * Carries only its source component; the event type itself is the payload.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
	public class PickupInteractionEvent : InteractionEvent
	{
		public PickupInteractionEvent(Component source) : 
			base(source)
		{
		}
	}
}
