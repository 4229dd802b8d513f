/*
 * Stun data with a combo count, damage and death types and a direction, defaulting to Default,
 * Damage and zero; WasStunnedEvent holds no data and is no InteractionEvent.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
	public class StunInteractionEvent : InteractionEvent
	{
		public int StunComboCount;
		public DamageType DamageType;
		public DeathType DeathType;
		public Vector3 Direction;

		public StunInteractionEvent(Component source, int stunComboCount, DamageType damageType = DamageType.Default, 
			DeathType deathType = DeathType.Damage, Vector3 direction = default(Vector3)) : base(source)
		{
			StunComboCount = stunComboCount;
			DamageType = damageType;
			DeathType = deathType;
			Direction = direction;
		}
	}

	public class WasStunnedEvent
	{
		
	}
}
