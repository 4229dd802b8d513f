// Hears every signal SharedTrigger sends (registered with SharedTrigger.RegisterGlobalSignalListener; GameConfiguration is one).
namespace Melbetix.Unity.Events
{
    public interface ISignalListener
    {
        /// <summary>
        /// Called for every signal, whatever the trigger name.
        /// </summary>
        void SendSignal(string triggerName, float signal);
    }
}
