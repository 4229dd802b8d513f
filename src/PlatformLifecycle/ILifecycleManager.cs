using System;

namespace Melbetix.PlatformLifecycle
{
    // The platform's application lifecycle: suspend and resume, going to the background, resource limits.
    public interface ILifecycleManager
    {
        /// <summary>
        /// Resume carries ResumeEventArgs; suspend carries no data.
        /// </summary>
        event EventHandler<ResumeEventArgs> OnResume;
        event EventHandler OnSuspend;
        event EventHandler<OnResourceAvailabilityChangedEventArgs> OnResourceAvailabilityChanged;
        bool InBackground();
        bool IsSuspended();
    }
}
