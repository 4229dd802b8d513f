/*
 * Toggles chosen position and rotation locks on a rigidbody each time ToggleRigidBodyParams runs.
 */
using UnityEngine;
public class FreezeRigidBody : MonoBehaviour
{
    public Rigidbody rb;
    public bool px;
    public bool py;
    public bool pz;
    public bool rx;
    public bool ry;
    public bool rz;
    void ToggleRigidBodyParams()
    {
        if (rb != null)
        {
            if (px)
             {
                // XOR flips each selected flag rather than setting it, so a second call with the
                // same booleans restores the original constraints. For example, with only px true,
                // FreezePositionX goes on, then off.
                rb.constraints ^= RigidbodyConstraints.FreezePositionX;
            }
            if (py)
            {
                rb.constraints ^= RigidbodyConstraints.FreezePositionY;
            }
            if (pz)
            {
                rb.constraints ^= RigidbodyConstraints.FreezePositionZ;
            }
            if (rx)
            {
                rb.constraints ^= RigidbodyConstraints.FreezeRotationX;
            }
            if (ry)
            {
                rb.constraints ^= RigidbodyConstraints.FreezeRotationY;
            }
            if (rz)
            {
                rb.constraints ^= RigidbodyConstraints.FreezeRotationZ;
            }

        }
    }
}
