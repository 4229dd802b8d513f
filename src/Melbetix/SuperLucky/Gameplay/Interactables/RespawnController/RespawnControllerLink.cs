using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Interactables.RespawnController
{
    // Links an object to the respawn controller that brings it back; the controller is moved where the object is restored.
    public class RespawnControllerLink : MonoBehaviour
    {
        public Component Controller;
    }
}
