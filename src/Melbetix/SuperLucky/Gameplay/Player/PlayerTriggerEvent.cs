using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Player
{
    // Sent to an object the player touches (or is made to touch) without a solid hit.
    public class PlayerTriggerEvent
    {
        public PlayerController Controller { get; private set; }
        public Collider Other { get; private set; }
        public bool IsTailSwipe { get; private set; }

        public PlayerTriggerEvent(PlayerController controller, Collider other, bool isTailSwipe)
        {
            Controller = controller;
            Other = other;
            IsTailSwipe = isTailSwipe;
        }
    }
}
