/*
 * Answers collision interactions with a damage event built from its public fields, and can also
 * damage NPCs directly through its own trigger.
 */
using UnityEngine;
using Melbetix.Events;

namespace Melbetix.SuperLucky.Interactions
{
	public class DamageInteractionSource : InteractionSource
	{
		public DamageType DamageType = DamageType.Default;

		public DeathType DeathType;

		public int Damage = 1;
        public bool DamageNpcOnTrigger;

		public DamageInteractionSource()
		{
		}

		protected override void OnCollisionInteraction(CollisionInteractionEvent e)
		{
			// Accepts the incoming event, then replies with damage through SendBack; the damage
			// event's direction stays zero.
			e.Accept();
			e.SendBack(new DamageInteractionEvent(this, DamageType, Damage, DeathType));
		}

        void OnTriggerEnter(Collider col)
        {

            if(DamageNpcOnTrigger && col.GetComponent<NPCElement>())
                col.SendEvent(new DamageInteractionEvent(this, DamageType, Damage, DeathType));
        }
	}
}
