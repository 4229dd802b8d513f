using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.MineCartSystem
{
    // Marks a pickup as a mine-cart boost: a pickup of effect MineCartBoost looks for it on itself or its children.
    public class MineCartBoostTrigger : MonoBehaviour
    {
    }
}
