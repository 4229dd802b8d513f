using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Npc.Companion
{
    // Sent on the player when it asks its companion to fire at the aimed point.
    public class PlayerCompanionFireEvent
    {
        public Vector3 PlayerAimTarget { get; private set; }

        public PlayerCompanionFireEvent(Vector3 playerAimTarget)
        {
            PlayerAimTarget = playerAimTarget;
        }
    }
}
