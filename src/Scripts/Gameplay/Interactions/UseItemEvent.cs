/*
 * Carries only its source component; no item data is attached.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
	public class UseItemEvent : InteractionEvent
	{
		public UseItemEvent(Component sourceComponent) :
			base(sourceComponent)
		{
		}
	}
}
