/*
 * Packages the end of a contact, either a physical collision or a trigger overlap, as an
 * interaction event with a surface normal and a flag saying which kind it was; each constructor
 * sets only the properties of its own kind.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
	public class CollisionExitInteractionEvent : InteractionEvent
	{
		public CollisionExitInteractionEvent(Component source, Collision collisionInfo) : base(source)
		{
			IsTrigger = false;
			CollisionInfo = collisionInfo;
            // When the collision reports no contact points, the normal falls back to world up.
            if (collisionInfo.contacts.Length > 0)
            {
                Normal = collisionInfo.contacts[0].normal;
            }
            else
            {
                Normal = Vector3.up;
            }
			
		}

		public CollisionExitInteractionEvent(Component source, Collider hitCollider)
			: base(source)
		{
			IsTrigger = true;
			HitCollider = hitCollider;
			Normal = Vector3.up;
		}

		/// <summary>
		/// CollisionInfo stays null here even when isTrigger is false, so only HitCollider and
		/// Normal are usable.
		/// </summary>
		public CollisionExitInteractionEvent(Component source, Collider hitCollider, Vector3 normal, bool isTrigger) : base(source)
		{
			IsTrigger = isTrigger;
			HitCollider = hitCollider;
			Normal = normal;
		}

        public Collision CollisionInfo
		{
			get;
			private set;
		}

		public Collider HitCollider
		{
			get;
			private set;
		}

		public Vector3 Normal
		{
			get;
			private set;
		}

		public bool IsTrigger
		{
			get;
			private set;
		}
	}
}
