/*
 * Event data with one settable Constrained flag for resource-availability change events.
 */
using System;

namespace Melbetix.PlatformLifecycle
{
    public class OnResourceAvailabilityChangedEventArgs : EventArgs
    {
        public bool Constrained { get; set; }
    }
}
