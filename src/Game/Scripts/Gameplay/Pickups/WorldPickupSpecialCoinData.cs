/*
 * Holds one public, writable Count that starts at zero.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Pickups
{
    public class WorldPickupSpecialCoinData
    {
        public int Count = 0;
    }
}
