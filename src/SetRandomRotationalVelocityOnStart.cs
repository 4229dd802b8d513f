/*
 * Gives a non-kinematic Rigidbody a random spin axis, with a speed drawn from NewVelocity at
 * Start.
 */
using UnityEngine;

public class SetRandomRotationalVelocityOnStart : MonoBehaviour
{
    public RangeValue NewVelocity = new RangeValue( 180.0f, 360.0f );

    void Start()
    {
        Rigidbody rb = GetComponent<Rigidbody>();

        if ( rb == null )
        {
            return;
        }
        
        // Kinematic bodies are skipped because physics doesn't move them.
        if ( rb.isKinematic == true )
        {
            return;
        }

        rb.angularVelocity = Random.onUnitSphere * NewVelocity.RandomInRange;
    }
}
