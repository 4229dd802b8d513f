using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Interactions
{
    // The burrow event under the interactions name; the player sends its bumps as this type so both names hear them.
    public class BurrowStateEvent : Player.BurrowStateEvent
    {
        public BurrowStateEvent(Component source, BurrowStateEventType type, Vector3 point) : base(source, type, point)
        {
        }
    }
}
