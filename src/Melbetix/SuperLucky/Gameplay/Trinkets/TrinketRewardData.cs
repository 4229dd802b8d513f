using Melbetix.SuperLucky.StatTracking;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Trinkets
{
    // Data asset of one kind of trinket reward: the stat event posted when it is collected.
    public class TrinketRewardData : ScriptableObject
    {
        public StatEventScriptableObject StatEventOnCollect;
    }
}
