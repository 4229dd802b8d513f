/*
 * Pushes the configured force and torque into a rigidbody once per DoForce call.
 */
using UnityEngine;

public class RigidBodyPeriodicForce : MonoBehaviour {
    public Rigidbody rb;
    public Vector3 force =Vector3.zero;
    public Vector3 torque = Vector3.zero;
	void DoForce()
    {
        if (rb != null)
        {
            rb.AddForce(force);
            rb.AddTorque(torque);
        }
    }
	
}
