/*
 * Carries one health value, CurrentNpcHealth, set at construction with the source component.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
	public class TookDamageEvent : InteractionEvent
	{
		public int CurrentNpcHealth;

		public TookDamageEvent(Component sourceComponent, int currentNpcHealth) :
			base(sourceComponent)
		{
			CurrentNpcHealth = currentNpcHealth;
		}
	}
}
