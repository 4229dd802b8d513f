/*
 * Carries one health change: old and new state, invulnerability time, whether the target was
 * alive, and an optional causing DamageInteractionEvent.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
	public class HealthStateChangeEvent : InteractionEvent
	{
		public int CurrentState { get; private set; }

		public int NewState { get; private set; }

		public float InvulnerableDuration { get; private set; }

		public bool WasAlive { get; private set; }

		public DamageInteractionEvent DamageInteractionEvent { get; private set; }

		/// <summary>
		/// True only when the state drops, so 3 to 2 damages while 3 to 3 or 2 to 3 does not.
		/// </summary>
		public bool IsDamaging
		{
			get 
			{
				return (CurrentState > NewState);
			}
		}

		public HealthStateChangeEvent(Component source, int currentState, int newState, bool wasAlive, float invulTime = 0f, DamageInteractionEvent damageInteractionEvent = null) : 
			base(source)
		{
			CurrentState = currentState;
			NewState = newState;
			InvulnerableDuration = invulTime;
			DamageInteractionEvent = damageInteractionEvent;
			WasAlive = wasAlive;
		}
	}
}
