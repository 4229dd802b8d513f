/*
 * Stores the normalized velocity of each throw event that is silent or accepted; a zero velocity
 * normalizes to zero.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
	public class MomentumFudge : Element
	{
		public Vector3 MomentumDirection;

		void OnThrow(ThrowInteractionEvent e)
		{
			if(e.IsSilentOrAccepted)
			{
				MomentumDirection = e.Velocity.normalized;
			}
		}

		void Start()
		{
			Events.RegisterEventHandler<ThrowInteractionEvent>(OnThrow);
		}
	}
}
