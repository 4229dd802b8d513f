using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.MineCartSystem
{
    // Marks a pickup on a mine-cart track as a boost: the pickup's MineCartBoost effect looks for it on the pickup.
    public class MineCartBoostTrigger : MonoBehaviour
    {
    }
}
