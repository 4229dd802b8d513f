/*
 * A lifecycle manager that always reports foreground and not suspended. Its three events are
 * declared but never raised here.
 */
using System;
using UnityEngine;

namespace Melbetix.PlatformLifecycle
{
    public class DummyLifecycleManager : ILifecycleManager
    {
        public event EventHandler<ResumeEventArgs> OnResume;
        public event EventHandler OnSuspend;
        public event EventHandler<OnResourceAvailabilityChangedEventArgs> OnResourceAvailabilityChanged;

        public bool InBackground()
        {
            return false;
        }

        public bool IsSuspended()
        {
            return false;
        }
    }
}
