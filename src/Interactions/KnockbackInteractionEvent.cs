/*
 * Knockback data: combo count, direction, death type and death duration, with direction defaulting
 * to zero, type to Damage and duration to zero.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
	public class KnockbackInteractionEvent : InteractionEvent
	{
		public float DeathDuration;
		public DeathType DeathType;
		public Vector3 Direction;
		public int ComboCount;

		public KnockbackInteractionEvent(Component source, int comboCount, Vector3 direction = default(Vector3), DeathType deathType = DeathType.Damage, float deathDuration = 0f) : 
			base(source)
		{
			ComboCount = comboCount;
			DeathDuration = deathDuration;
			Direction = direction;
			DeathType = deathType;
		}
	}
}
