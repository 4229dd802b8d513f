/*
 * Carries the PickupEffect of a collected world pickup; the constructor sets it and outside code
 * can only read it.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Pickups
{
    public class WorldPickupCollectedEvent
    {
        public WorldPickupCollectedEvent(PickupEffect pickupEffect)
        {
            PickupEffect = pickupEffect;
        }

        public PickupEffect PickupEffect
        {
            get;
            private set;
        }
    }
}
