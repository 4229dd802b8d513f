using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Npc.Companion
{
    // Sent on the player when the companion is told to go to a place or object.
    public class PlayerCompanionGoToEvent
    {
        public Transform GoTo { get; private set; }

        public PlayerCompanionGoToEvent(Transform goTo)
        {
            GoTo = goTo;
        }
    }
}
