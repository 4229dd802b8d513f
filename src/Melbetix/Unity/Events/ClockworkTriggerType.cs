// What starts a clockwork action: a tick of the clock, the player touching or entering it, or a manual shared trigger.
namespace Melbetix.Unity.Events
{
    public enum ClockworkTriggerType
    {
        Tick,
        /// <summary>
        /// PlayerCollision is a physical touch; PlayerTrigger is entering a trigger volume.
        /// </summary>
        PlayerCollision,
        PlayerTrigger,
        Manual
    }
}
