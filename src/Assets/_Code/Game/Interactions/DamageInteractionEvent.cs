/*
 * Carries a hit's damage details: kind, amount, how the victim should die, a direction, a death
 * duration and an enemy type. Defaults let most senders pass only the source. The static helper
 * maps a damage-type flag value to a small index.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
	public class DamageInteractionEvent : InteractionEvent
	{
		public DamageInteractionEvent(Component source, DamageType damageType = DamageType.Default, int damage = 1, DeathType deathType = DeathType.Damage, Vector3 direction = default(Vector3), float deathDuration = 0f, bool hasCustomBurrowBump = false, NPCElement.EnemyType enemyTypeValue = NPCElement.EnemyType.Unknown) : base(source)
		{
			DamageType = damageType;
			DeathType = deathType;
			Damage = damage;
			Direction = direction;
			DeathDuration = deathDuration;
            HasCustomBurrowBumpFeedback = hasCustomBurrowBump;
            EnemyTypeValue = enemyTypeValue;
		}

		public DamageType DamageType
		{
			get;
			private set;
		}
        
        public DeathType DeathType
        {
            get;
            private set;
        }

        public float DeathDuration
        {
            get;
            private set;
        }

		public int Damage
		{
			get;
			private set;
		}

		/// <summary>
		/// Unlike the first four, this property and the two after it have public setters, so
		/// handlers may change them after construction.
		/// </summary>
		public Vector3 Direction
		{
			get;
			set;
		}

        public bool HasCustomBurrowBumpFeedback
        {
            get;
            set;
        }

        public NPCElement.EnemyType EnemyTypeValue
        {
            get;
            set;
        }

        public static int GetIndexDamageFromDamageType(DamageType damageType)
        {
            if (damageType == DamageType.None)
            {
                return 0;
            }

            // Burrowed is ignored here.
            if (damageType == DamageType.Burrowed)
            {
                return 0;
            }

            // Returns the position of the lowest set bit, so an int value of 12 (binary 1100)
            // gives 2. A value with no bit set, or with bit 0 set, also yields 0, the same result
            // as None.
            for (int i = 0; i < 32; ++i)
            {
                if (((int)damageType & (1 << i)) != 0)
                {
                    return i;
                }
            }

            return 0;
        }
	}
}
