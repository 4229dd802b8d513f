using Melbetix.SuperLucky.Gameplay.Player;

namespace SCEPTER
{
    // Sent to the objects close to the player's feet when it tries to jump; cancelling it stops the jump.
    public class NearbyPlayerControllerAttemptingJumpEvent : PlayerControllerEvent
    {
        /// <summary>
        /// Only passes the controller on and holds no state of its own.
        /// </summary>
        public NearbyPlayerControllerAttemptingJumpEvent(PlayerController controller) : base(controller)
        {
        }
    }
}
