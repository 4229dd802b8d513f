/*
 * Base for components that react to collisions: Start registers a handler that checks each event
 * against the component's enabled flag and RespondsTo, and only then passes it to the abstract
 * OnCollisionInteraction.
 */
using Melbetix.Unity.EditorHelpers;
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
	public abstract class InteractionSource : Element
	{
		[Tooltip("Whether to respond to triggers, collision, none, or both.")]
		public InteractionResponseTrigger RespondsTo = InteractionResponseTrigger.All;

		public bool GetCanRespondTo(CollisionInteractionEvent e)
		{
			if(!enabled)
				return false;

			if(e == null || RespondsTo == InteractionResponseTrigger.None)
				return false;

			if(RespondsTo == InteractionResponseTrigger.All)
				return true;


			// With Trigger set, a trigger event passes and a non-trigger one is rejected;
			// Collision does the reverse.
			var interactionType = e.IsTrigger? InteractionResponseTrigger.Trigger: InteractionResponseTrigger.Collision;

			return RespondsTo == interactionType;
		}

		void OnCollisionEvent(CollisionInteractionEvent e)
		{
			if(GetCanRespondTo(e))
			{
				OnCollisionInteraction(e);
			}
		}

		protected abstract void OnCollisionInteraction(CollisionInteractionEvent e);

		protected virtual void Start()
		{
			Events.RegisterEventHandler<CollisionInteractionEvent>(OnCollisionEvent);
		}
	}
}
