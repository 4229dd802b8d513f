/*
 * Event data carrying a settable count of seconds spent suspended before resuming.
 */
using System;

namespace Melbetix.PlatformLifecycle
{
    public class ResumeEventArgs : EventArgs
    {
        public float SecondsSuspended { get; set; }
    }
}
