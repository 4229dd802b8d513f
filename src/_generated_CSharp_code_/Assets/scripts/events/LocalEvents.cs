// All custom classes, extensions and structures related to LocalEvents

using UnityEngine;
using System;
using System.ComponentModel;
using Component = UnityEngine.Component;

namespace Melbetix.Events
{
	/// <summary>
	/// Lets any Component reach the LocalEvents chosen by FindLocalEvents to register handlers on
	/// or send events through its Events node.
	/// </summary>
	public static class LocalEventsComponentExtensions
	{

		public static bool RegisterEventHandler(
			this Component comp,
			string eventName,
			Action callback,
			bool addListenerIfMissing = true)
		{
			// Returns false when no LocalEvents is found and none is created, for example with the
			// flag false or a null comp.
			Unity.Events.LocalEvents localEvents = FindLocalEvents(comp, addListenerIfMissing);

			if (localEvents != null)
			{
				localEvents.Events.RegisterEventHandler(eventName, callback);
				return true;
			}

			return false;
		}

		public static bool RegisterEventHandler<T>(
			this Component comp,
			Action<T> callback,
			bool addListenerIfMissing = true)
		{
			Unity.Events.LocalEvents localEvents = FindLocalEvents(comp, addListenerIfMissing);

			if (localEvents == null && addListenerIfMissing)
			{
				localEvents = comp.gameObject.AddComponent<Unity.Events.LocalEvents>();
			}

			if (localEvents != null)
			{
				localEvents.Events.RegisterEventHandler<T>(callback);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Searches without adding, so sending never creates a LocalEvents; otherwise returns what
		/// the node's SendEvent reports.
		/// </summary>
		public static bool SendEvent(this Component comp, object eventObject)
		{
			Unity.Events.LocalEvents localEvents = FindLocalEvents(comp, false);

			if (localEvents != null)
			{
				return localEvents.Events.SendEvent(eventObject);
			}

			return false;
		}

		public static bool SendExplicitEvent<T>(
			this Component comp,
			T eventObject=default(T))
		{
			Unity.Events.LocalEvents localEvents =
				FindLocalEvents(comp, addIfMissing: false);

			if (localEvents != null)
			{
				return localEvents.Events.SendExplicitEvent(eventObject);
			}

			return false;
		}

		const int HACK_MAXIMUM_LOCAL_EVENTS_SEARCH_LEVEL = 10;

		public static Unity.Events.LocalEvents FindLocalEvents(
			this Component comp,
			bool addIfMissing = false)
		{
			if (comp == null)
			{
				return null;
			}

			// Find LocalEvents on transform or first parent with LocalEvents
			Transform lookupTransform = comp.transform;
			Unity.Events.LocalEvents localEvents = null;
			int parentSearchCount = 0;
			do
			{
				// LocalEvents is checked before the Rigidbody test, so one on a Rigidbody's own
				// object is still found.
				localEvents = lookupTransform.GetComponent<Unity.Events.LocalEvents>();

				// Only walk up if we can't find Rigidbody and not going higher than HACK limit
				if (
					localEvents == null
					&& lookupTransform.GetComponent<Rigidbody>() == null
					&& lookupTransform.parent != null
				)
				{
					lookupTransform = lookupTransform.parent;
					++parentSearchCount;
					// The own object plus ten ancestors get checked; the eleventh climb breaks
					// first, leaving lookupTransform on that unchecked ancestor for the add below.
					if (parentSearchCount > HACK_MAXIMUM_LOCAL_EVENTS_SEARCH_LEVEL)
					{
						break;
					}
				}
				else
				{
					// Reached when LocalEvents was found, the root was hit, or a Rigidbody stopped
					// the climb; only the Rigidbody case keeps lookupTransform, so an add goes to
					// that body, otherwise to comp's own object.
					if (lookupTransform.GetComponent<Rigidbody>() == null)
					{
						lookupTransform = comp.transform;
					}
					break;
				}
			}
			while (localEvents == null);

			if (localEvents == null && addIfMissing)
			{
				localEvents = lookupTransform.gameObject.AddComponent<Unity.Events.LocalEvents>();
			}

			return localEvents;
		}
	}
}

public class LocalEventsRelay : Melbetix.Unity.Events.LocalEvents
{
	[SerializeField] Melbetix.Unity.Events.LocalEvents _relayTarget = null;

	void Awake()
	{
		// With no target assigned nothing is routed.
		if (_relayTarget != null)
		{
			RouteTo(_relayTarget.Events);
		}
	}
}
