namespace Melbetix.SuperLucky.QuestSystem.Receptacle
{
    // The states of a quest receptacle: activated once the item it waits for is placed in it.
    public enum State
    {
        Deactivated,
        Activated
    }

    // Sent on a receptacle's events when its state changes (TeslaElectric powers up on Activated).
    public class ReceptacleStateChangeEvent
    {
        public ReceptacleStateChangeEvent(State oldState, State newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public State OldState { get; private set; }

        public State NewState { get; private set; }
    }
}
