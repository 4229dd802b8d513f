/*
 * Carries only its source component; the event type itself is the payload.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
	public class JumpInteractionEvent : InteractionEvent
	{
		public JumpInteractionEvent(Component source) : 
			base(source)
		{
		}
	}
}
