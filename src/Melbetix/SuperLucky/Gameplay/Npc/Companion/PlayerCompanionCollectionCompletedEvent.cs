namespace Melbetix.SuperLucky.Gameplay.Player
{
    // Sent when a companion has collected what it was sent to (Collectable), or gave up on it (null).
    public class PlayerCompanionCollectionCompletedEvent
    {
        public TriggerOnPlayerTrigger Collectable { get; private set; }

        public PlayerCompanionCollectionCompletedEvent(TriggerOnPlayerTrigger collectable = null)
        {
            Collectable = collectable;
        }
    }
}
