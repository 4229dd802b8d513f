/*
 * Carries only its source component; no further data is attached.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
	public class StompInteractionEvent : InteractionEvent
	{
		public StompInteractionEvent(Component source) : 
			base(source)
		{
		}
	}
}
