/*
 * Base for a component handling event type T; Start registers the abstract handler, so overrides
 * of Start must call base.
 */
using Melbetix.Unity.EditorHelpers;
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
	public abstract class InteractionReceiver<T> : Element where T : InteractionEvent
	{
		public abstract void OnInteractionEvent(T e);

		protected virtual void Start()
		{
			Events.RegisterEventHandler<T>(OnInteractionEvent);
		}
	}
}
