using Melbetix.SuperLucky.StatTracking;

namespace Melbetix.Core.Debug
{
    // Turns one kind of stat event into stat updates.
    public interface IStatEventProcessor
    {
        void Process(IStatEvent statEvent, string id = "");
    }
}
