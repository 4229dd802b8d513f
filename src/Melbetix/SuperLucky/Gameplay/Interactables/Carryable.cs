using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Interactables
{
    // Marks an object the player can pick up and carry (AimableThrowable makes sure its object has one).
    public class Carryable : MonoBehaviour
    {
    }
}
