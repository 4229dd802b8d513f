namespace Melbetix.SuperLucky.Gameplay.Player
{
    // Sent on the player's events when the aim reticle creates its state, so the controller reads the same state.
    public class PlayerAimReticleInitializationEvent
    {
        public AimReticleState ReticleState { get; private set; }

        public PlayerAimReticleInitializationEvent(AimReticleState reticleState)
        {
            ReticleState = reticleState;
        }
    }
}
