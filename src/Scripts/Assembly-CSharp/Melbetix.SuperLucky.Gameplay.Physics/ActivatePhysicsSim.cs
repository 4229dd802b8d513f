using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Physics
{
    /// <summary>
    ///   Script to activate standard physics colliders in the world that
    ///   are still deactivated in the editor as an optimization.
    /// </summary>
    public class ActivatePhysicsSim : MonoBehaviour
    {
        private void Start()
        {
            var rb = GetComponent<Rigidbody>();
            if (rb == null)
                return;

            rb.isKinematic = false;
            rb.detectCollisions = true;
            rb.useGravity = true;
            rb.WakeUp();
        }
    }
}
