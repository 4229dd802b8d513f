/*
 * Gives a component its own EventNode, created on first use, and can redirect it to another node
 * such as a shared one.
 */
using UnityEngine;

namespace Melbetix.Unity.Events
{
    public class LocalEvents : MonoBehaviour
    {
        private EventNode _events;

        public EventNode Events
        {
            get
            {
                if (_events == null)
                {
                    _events = new EventNode();
                }
                return _events;
            }
            protected set
            {
                _events = value;
            }
        }

        public void RouteTo(EventNode routeTarget)
        {
            // Null and the current node are ignored. Otherwise the current node is passed to
            // CopyEventHandlersFromSource on routeTarget before routeTarget replaces it.
            if (routeTarget != null && routeTarget != Events)
            {
                routeTarget.CopyEventHandlersFromSource(Events);
                Events = routeTarget;
            }
        }
    }
}
