/*
 * Routes events to delegates keyed by an integer: the hash code of an event name string, or of the
 * event's type. Registration wraps each delegate in a handler that invokes it by reflection with
 * zero or one argument, and stores it in a per-key list without duplicates. Removal deletes every
 * matching delegate and drops keys left empty. Sending looks up the key, calls each handler in
 * turn on a copy of the list, and reports whether any handler was called.
 */
using Melbetix.Unity.Debug;
using System;
using System.Collections.Generic;

namespace Melbetix.Unity.Events
{
    public class EventNode
    {
        /// <summary>
        /// Equality compares the wrapped delegates, which lets List.Contains reject registering the
        /// same delegate twice under one key.
        /// </summary>
        private abstract class DelegateCallbackHandler : IEquatable<DelegateCallbackHandler>
        {
            public abstract void Execute(object eventObject);

            protected DelegateCallbackHandler(Delegate delegateInstance)
            {
                DelegateInstance = delegateInstance;
            }

            public Delegate DelegateInstance { get; private set; }

            public bool Equals(DelegateCallbackHandler other)
            {
                return other.DelegateInstance == DelegateInstance;
            }
        }

        private class DelegateVoidCallbackHandler : DelegateCallbackHandler
        {
            public DelegateVoidCallbackHandler(Delegate delegateInstance)
                : base(delegateInstance)
            {
            }

            public override void Execute(object eventObject)
            {
                // Invoked with no arguments, so the event object is ignored; named string events
                // reach void callbacks this way.
                DelegateInstance.Method.Invoke(DelegateInstance.Target, null);
            }
        }

        private class DelegateOneParamCallbackHandler : DelegateCallbackHandler
        {
            public DelegateOneParamCallbackHandler(Delegate delegateInstance)
                : base(delegateInstance)
            {
            }

            /// <summary>
            /// One argument array shared by every one-parameter handler and reused on each call,
            /// rather than allocated per event.
            /// </summary>
            private static object[] _oneItemArray = new object[1];

            public override void Execute(object eventObject)
            {
                _oneItemArray[0] = eventObject;
                DelegateInstance.Method.Invoke(DelegateInstance.Target, _oneItemArray);
            }
        }

        private Dictionary<int, List<DelegateCallbackHandler>> _typedReceivers =
            new Dictionary<int, List<DelegateCallbackHandler>>();

        private void RegisterEventHandler(int hashCode, DelegateCallbackHandler handler)
        {
            if (handler != null)
            {
                List<DelegateCallbackHandler> handlers;
                if (!_typedReceivers.TryGetValue(hashCode, out handlers))
                {
                    handlers = new List<DelegateCallbackHandler>();
                    _typedReceivers.Add(hashCode, handlers);
                }

                if (!handlers.Contains(handler))
                {
                    handlers.Add(handler);
                }
            }
        }

        private void RemoveEventHandler(int hashCode, Delegate callback)
        {
            List<DelegateCallbackHandler> handlers;
            if (_typedReceivers.TryGetValue(hashCode, out handlers))
            {
                // Walks backwards so that RemoveAt does not skip the element after a removed one.
                // Every handler wrapping the callback is removed.
                for (int i = handlers.Count - 1; i >= 0; --i)
                {
                    if (handlers[i].DelegateInstance == callback)
                    {
                        handlers.RemoveAt(i);
                    }
                }

                if (handlers.Count == 0)
                {
                    _typedReceivers.Remove(hashCode);
                }
            }
        }

        private bool SendEvent(int hashCode, object eventObject)
        {
            bool sent = false;
            List<DelegateCallbackHandler> handlers;

            if (_typedReceivers.TryGetValue(hashCode, out handlers))
            {
                // Iterates a copy, so callbacks can register or remove handlers during dispatch
                // without disturbing this loop; such changes apply from the next send.
                handlers = new List<DelegateCallbackHandler>(handlers);
                for (int i = 0; i < handlers.Count; ++i)
                {
                    DelegateCallbackHandler handler = handlers[i];

                    if (handler != null)
                    {
                        // An exception is logged and the remaining handlers still run, and the
                        // throwing handler still counts as sent.
                        try
                        {
                            handler.Execute(eventObject);
                        }
                        catch (Exception ex)
                        {
                            DebugMelbetix.LogException(ex);
                        }

                        sent = true;
                    }
                    else
                    {
                        DebugMelbetix.LogError("NULL ACTION");
                    }
                }
            }

            return sent;
        }


        private bool SendEvent(Type eventType, object eventObject)
        {
            return SendEvent(eventType.GetHashCode(), eventObject);
        }

        public void RegisterEventHandler(string eventName, System.Action callback)
        {
            RegisterEventHandler(eventName.GetHashCode(), new DelegateVoidCallbackHandler(callback));
        }

        public void RegisterEventHandler<T>(Action<T> callback)
        {
            RegisterEventHandler(typeof (T).GetHashCode(), new DelegateOneParamCallbackHandler(callback));
        }

        public void RemoveEventHandler(string eventName, System.Action callback)
        {
            RemoveEventHandler(eventName.GetHashCode(), callback);
        }

        public void RemoveEventHandler<T>(Action<T> callback)
        {
            RemoveEventHandler(typeof (T).GetHashCode(), callback);
        }

        /// <summary>
        /// Keys by the compile-time type T, so a derived object sent as its base type reaches
        /// Action&lt;Base&gt; handlers. SendEvent(object) differs because it uses the runtime type.
        /// </summary>
        public bool SendExplicitEvent<T>(T eventObject)
        {
            return SendEvent(typeof (T), eventObject);
        }

        public bool SendEvent(object eventObject)
        {
            bool sent = false;
            sent = SendEvent(eventObject.GetType(), eventObject);
            // A string is sent twice: once to Action<string> handlers by its type, and once to
            // handlers registered under that string as an event name.
            if (eventObject is string)
            {
                sent |= SendEvent(eventObject.GetHashCode(), eventObject);
            }
            return sent;
        }

        public bool SendStringEvent(string eventName)
        {
            return SendEvent(eventName.GetHashCode(), eventName);
        }

        /// <summary>
        /// The same handler objects are added under the same keys, not copies; handlers already
        /// present here are skipped.
        /// </summary>
        public void CopyEventHandlersFromSource(EventNode source)
        {
            if (source != null)
            {
                foreach (var kvp in source._typedReceivers)
                {
                    foreach (var handler in kvp.Value)
                    {
                        RegisterEventHandler(kvp.Key, handler);
                    }
                }
            }
        }
    }
}
