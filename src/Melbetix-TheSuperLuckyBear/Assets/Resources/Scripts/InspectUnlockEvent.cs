/*
 * Plain data object carrying one ShouldInspect flag, set by its constructor.
 */
using Melbetix.Core;

namespace Melbetix.SuperLucky.Events
{
    public class InspectUnlockEvent
    {
        public bool ShouldInspect;

        public InspectUnlockEvent(bool shouldInspect)
        {
            ShouldInspect = shouldInspect;
        }
    }
}
