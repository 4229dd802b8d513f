/*
 * Carries a throw velocity, fixed at construction; MomentumFudge reads its direction.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
	public class ThrowInteractionEvent : InteractionEvent
	{
		public Vector3 Velocity { get; private set; }

		public ThrowInteractionEvent(Component source, Vector3 velocity) :
			base(source)
		{
			Velocity = velocity;
		}
	}
}
