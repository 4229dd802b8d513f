/*
 * Base event object that handlers can mark as canceled; only Cancel sets the flag, and nothing
 * resets it.
 */
namespace Melbetix.Unity.Events
{
    public class CoreEvent
    {
        public bool Canceled { get; private set; }

        public void Cancel()
        {
            Canceled = true;
        }
    }
}
