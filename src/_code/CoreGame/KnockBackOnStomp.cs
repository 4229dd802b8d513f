/*
 * Pushes this object away from a stomp with a one-off explosion impulse on the first Rigidbody
 * found on it or its children, skipping kinematic bodies.
 */
using UnityEngine;
using Melbetix.SuperLucky.Interactions;
using Melbetix.Unity.Debug;

public class KnockBackOnStomp : MonoBehaviour
{
    private Rigidbody _rigidbody;
    private float _lastKnockback;

    public void DoKnockBack (Vector3 sourcePosition, float force, float forceRadius)
    {
        // Calls that share one Time.time value, such as several stomps in the same step, apply
        // only the first impulse.
        if (Time.time != _lastKnockback)
        {
            if (_rigidbody == null)
                _rigidbody = GetComponentInChildren<Rigidbody>();

            if (_rigidbody != null && !_rigidbody.isKinematic)
            {
                _lastKnockback = Time.time;
                _rigidbody.AddExplosionForce(force, sourcePosition, forceRadius,
                    2f, ForceMode.Impulse);
            }
        }
    }
}
