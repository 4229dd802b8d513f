/*
 * Records a direction and an air time given by the sender; both are read-only after construction.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
	public class ExitBurrowInteractionEvent : InteractionEvent
	{
		public ExitBurrowInteractionEvent(Component source, Vector3 direction, float timeInAir) : base(source)
		{
			SourceDirection = direction;
			SourceTimeInAir = timeInAir;
		}

		public Vector3 SourceDirection
		{
			get;
			private set;
		}

		public float SourceTimeInAir
		{
			get;
			private set;
		}
	}
}
