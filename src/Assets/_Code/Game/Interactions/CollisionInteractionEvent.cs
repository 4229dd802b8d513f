/*
 * Raised when a contact begins, with the same shape as the exit event: the collision constructor
 * takes the first contact's normal, the trigger constructor fixes the normal to up, and the third
 * constructor takes every value from the caller.
 */
using System;
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
	[Serializable]
	public class CollisionInteractionEvent : InteractionEvent
	{
		public CollisionInteractionEvent(Component source, Collision collisionInfo) : base(source)
		{
            // Guards the index: a collision with no contacts gets world up instead.
            if (collisionInfo.contacts.Length > 0)
            {
                Normal = collisionInfo.contacts[0].normal;
            }
            else
            {
                Normal = Vector3.up;
            }
			IsTrigger = false;
			CollisionInfo = collisionInfo;
		}

		/// <summary>
		/// CollisionInfo is left null for triggers, so handlers must read HitCollider when
		/// IsTrigger is true.
		/// </summary>
		public CollisionInteractionEvent(Component source, Collider hitCollider) : base(source)
		{
			IsTrigger = true;
			HitCollider = hitCollider;
			Normal = Vector3.up;
		}

		public CollisionInteractionEvent(Component source, Collider hitCollider, Vector3 normal, bool isTrigger) : base(source)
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
