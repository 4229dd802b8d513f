/*
 * Routes named triggers and float signals from senders to listeners over event nodes. Names
 * starting with "local_" (any case) stay on the sender's local node, found through a
 * RelaySharedTrigger or FindLocalEvents; other names go to GlobalEvents.Node, and their listeners
 * register on both their local node and the global one. Each listener is wrapped in a controller
 * that filters events by case-insensitive name and by its Behaviour still existing, plus enabled
 * state and cooldown for triggers. Sends report to one shared static callback chain, and signals
 * also reach a single global ISignalListener.
 */
using Melbetix.Events;
using Melbetix.Unity.Debug;
using System;
using UnityEngine;

namespace Melbetix.Unity.Events
{
	public static class SharedTrigger
	{
		public static void ListenForSignal(
			EventNode node,
			Action<float> signalAction,
			string triggerName,
			Behaviour requiredBehavior)
		{
			SignalController requiredBehaviorTriggerController = new SignalController(triggerName, signalAction, requiredBehavior);

			// The controller is the handler, so its name check decides which of the many listeners
			// on a node actually runs.
			node.RegisterEventHandler<SharedClockworkSignalEvent>(requiredBehaviorTriggerController.TryTrigger);

			// Non-local names also listen on GlobalEvents.Node, which is where Send(string, ...)
			// and the non-local branch of Send(Component, ...) deliver them.
			if (!triggerName.StartsWith("local_", StringComparison.OrdinalIgnoreCase))
			{
				GlobalEvents.Node.RegisterEventHandler<SharedClockworkSignalEvent>(requiredBehaviorTriggerController.TryTrigger);
			}
		}
		
		public static void ListenForSignal(
			Behaviour behavior,
			Action<float> signalAction,
			string triggerName)
		{
			// For a non-null behaviour a LocalEvents is added when the search finds none, so
			// Events has a node to register on.
			LocalEvents localEvents = behavior.FindLocalEvents(addIfMissing: true);

			ListenForSignal(localEvents.Events, signalAction, triggerName, behavior);
		}

		public static void Listen(
			EventNode node,
			Action triggerAction,
			string triggerName,
			Behaviour requiredBehavior,
			float cooldown)
		{
			TriggerController requiredBehaviorTriggerController = new TriggerController(triggerName, triggerAction, requiredBehavior, cooldown);

			node.RegisterEventHandler<SharedClockworkTriggerEvent>(requiredBehaviorTriggerController.TryTrigger);

			if (!triggerName.StartsWith("local_", StringComparison.OrdinalIgnoreCase))
			{
				GlobalEvents.Node.RegisterEventHandler<SharedClockworkTriggerEvent>(requiredBehaviorTriggerController.TryTrigger);
			}
		}
		
		public static void Listen(
			Behaviour behavior,
			Action triggerAction,
			string triggerName,
			float cooldown = -1)
		{
			LocalEvents localEvents = behavior.FindLocalEvents(addIfMissing: true);

			Listen(localEvents.Events, triggerAction, triggerName, behavior, cooldown);
		}

		public static void Send(
			EventNode target,
			string triggerName,
			GameObject context,
			ClockworkTriggerType triggerType = ClockworkTriggerType.Manual)
		{
			if (string.IsNullOrEmpty(triggerName))
			{
				return;
			}

			// A null target skips delivery but still reports to the sent callback below.
			if (target != null)
			{
				target.SendEvent(new SharedClockworkTriggerEvent(triggerType, triggerName));
			}

			TriggerMessageSentCb(triggerName, context);
		}
		
		public static void Send(
			string triggerName,
			GameObject context,
			ClockworkTriggerType triggerType = ClockworkTriggerType.Manual)
		{
			// Without a GlobalEvents instance nothing is delivered and the sent callback is not
			// invoked either.
			if (GlobalEvents.HasInstance)
			{
				Send(GlobalEvents.Node, triggerName, context, triggerType);
			}
		}
		
		public static void Send(
			Component source,
			string triggerName,
			GameObject context,
			ClockworkTriggerType triggerType = ClockworkTriggerType.Manual)
		{
			if (triggerName.StartsWith("local_", StringComparison.OrdinalIgnoreCase))
			{
				// A RelaySharedTrigger on the sender's own object takes precedence; if it is
				// absent or returns null, the search falls back to FindLocalEvents, which creates
				// nothing here.
				RelaySharedTrigger sharedTriggerRelay = source.GetComponent<RelaySharedTrigger>();
				EventNode relayTarget = null;
				if (sharedTriggerRelay != null)
				{
					relayTarget = sharedTriggerRelay.GetRelay();
				}
				if (relayTarget == null)
				{
					LocalEvents localEvents = source.FindLocalEvents();
					if (localEvents != null)
					{
						relayTarget = localEvents.Events;
					}
				}

				// With no relay and no LocalEvents the trigger is dropped without invoking the
				// sent callback.
				if (relayTarget != null)
				{
					Send(relayTarget, triggerName, context, triggerType);
				}
			}
			else
			{
				Send(triggerName, context, triggerType);
			}
		}

		public static void SendSignal(
			EventNode target,
			string triggerName,
			float signal,
			GameObject context)
		{
			if (string.IsNullOrEmpty(triggerName))
			{
				return;
			}

			// The global listener receives every signal that passes the empty-name check, local
			// ones included and even when target is null.
			if (_globalSignalListener != null)
			{
				_globalSignalListener.SendSignal(triggerName, signal);
			}

			if (target != null)
			{
				target.SendEvent(new SharedClockworkSignalEvent(triggerName, signal));
			}

			TriggerSignalSentCb(triggerName, context, signal);
		}
		
		public static void SendSignal(
			string triggerName,
			float signal,
			GameObject context)
		{
			if (GlobalEvents.HasInstance)
			{
				SendSignal(GlobalEvents.Node, triggerName, signal, context);
			}
		}
		
		public static void SendSignal(
			Component source,
			string triggerName,
			float signal,
			GameObject context)
		{
			if (triggerName.StartsWith("local_", StringComparison.OrdinalIgnoreCase))
			{
				RelaySharedTrigger sharedTriggerRelay = source.GetComponent<RelaySharedTrigger>();
				EventNode relayTarget = null;
				if (sharedTriggerRelay != null)
				{
					relayTarget = sharedTriggerRelay.GetRelay();
				}
				if (relayTarget == null)
				{
					LocalEvents localEvents = source.FindLocalEvents();
					if (localEvents != null)
					{
						relayTarget = localEvents.Events;
					}
				}

				if (relayTarget != null)
				{
					SendSignal(relayTarget, triggerName, signal, context);
				}
			}
			else
			{
				SendSignal(triggerName, signal, context);
			}
		}

		private class TriggerController
		{
			public string TriggerName;
			public Action SharedAction;
			public Behaviour RequiredBehavior;
			public float Cooldown = -1;

			public TriggerController(string triggerName, Action sharedAction, Behaviour requiredBehavior, float cooldown)
			{
				TriggerName = triggerName;
				SharedAction = sharedAction;
				RequiredBehavior = requiredBehavior;
				if (cooldown > 0)
				{
					Cooldown = cooldown;
					// Starting at -cooldown lets the first event pass: with cooldown 2 at
					// Time.time 0, the test 0 < -2 + 2 is false.
					_lastTrigger = -cooldown;
				}
			}

			private float _lastTrigger;

			public void TryTrigger(SharedClockworkTriggerEvent e)
			{
				// Without a cooldown the test is Time.time < 0 + -1, which fails for any
				// non-negative time. With cooldown 2 and a fire at 5.0, an event at 6.5 is dropped
				// (6.5 < 7) and one at 7.0 runs.
				if (Time.time < _lastTrigger + Cooldown)
				{
					return;
				}
				
				if (RequiredBehavior == null)
					return;

				// A destroyed Unity object compares equal to null, so destroyed or disabled owners
				// ignore triggers while staying registered.
				if (!RequiredBehavior.enabled)
					return;

				if (string.IsNullOrEmpty(e.SharedName))
				{
					return;
				}

				if (
					string.Compare(e.SharedName, TriggerName, StringComparison.OrdinalIgnoreCase) != 0
				)
					return;

				// The timestamp is set only after every filter passes, so events for other names
				// never restart this cooldown.
				_lastTrigger = Time.time;
				SharedAction();
			}
		}

		private class SignalController
		{
			public string TriggerName;
			public Action<float> SharedAction;
			public Behaviour RequiredBehavior;

			public SignalController(string triggerName, Action<float> sharedAction, Behaviour requiredBehavior)
			{
				TriggerName = triggerName;
				SharedAction = sharedAction;
				RequiredBehavior = requiredBehavior;
			}
			
			public void TryTrigger(SharedClockworkSignalEvent e)
			{
				// Unlike triggers, signals have no cooldown and still reach disabled behaviours;
				// only a null or destroyed one blocks them.
				if (RequiredBehavior == null)
					return;

				if (string.IsNullOrEmpty(e.SharedName))
				{
					return;
				}

				if (
					string.Compare(e.SharedName, TriggerName, StringComparison.OrdinalIgnoreCase) != 0
				)
					return;

				SharedAction(e.Signal);
			}
		}
		
		public static void RegisterGlobalSignalListener(ISignalListener signalListener)
		{
			if (_globalSignalListener != null)
			{
				// The old listener is replaced regardless, so only the latest registration
				// receives signals.
				DebugMelbetix.LogError("RegisterSignalListener() called but global listener already registered. Replacing old reference with new.");
			}
			
			_globalSignalListener = signalListener;
		}

		private static Action<string, GameObject, float> _onMessageSentCb;
		private static ISignalListener _globalSignalListener;

		private static void TriggerMessageSentCb(string trigger, GameObject context)
		{
			// float.MaxValue in the third argument marks a plain trigger, while signal sends pass
			// their real value.
			_onMessageSentCb?.Invoke(trigger, context, float.MaxValue);
		}
		
		private static void TriggerSignalSentCb(string trigger, GameObject context, float signal)
		{
			_onMessageSentCb?.Invoke(trigger, context, signal);
		}

		public static void RegisterOnMessageSentCb(Action<string, GameObject, float> cb)
		{
			// Callbacks combine into one static multicast delegate shared by every send; removal
			// needs an equal delegate.
			_onMessageSentCb += cb;
		}

		public static void RemoveOnMessageSentCb(Action<string, GameObject, float> cb)
		{
			_onMessageSentCb -= cb;
		}
	}

	/// <summary>
	/// Immutable once built; listeners match it only by SharedName, ignoring case, and never read
	/// Type.
	/// </summary>
	public class SharedClockworkTriggerEvent
	{
		public SharedClockworkTriggerEvent(ClockworkTriggerType type, string sharedName)
		{
			Type = type;
			SharedName = sharedName;
		}

		public ClockworkTriggerType Type { get; private set; }
		public string SharedName { get; private set; }
	}

	public class SharedClockworkSignalEvent
	{
		public SharedClockworkSignalEvent(string sharedName, float signal)
		{
			SharedName = sharedName;
			Signal = signal;
		}

		public string SharedName { get; private set; }
		public float Signal { get; private set; }
	}
}
