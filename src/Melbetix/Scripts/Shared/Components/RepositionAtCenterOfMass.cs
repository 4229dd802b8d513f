/*
 * Moves this object to the world center of mass of the Rigidbody that
 * HelperFunctions.FindComponentUpwards returns, once at Start.
 */
using UnityEngine;

public class RepositionAtCenterOfMass : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
        Rigidbody rb = HelperFunctions.FindComponentUpwards<Rigidbody>( this, false );
        if ( rb == null )
        {
            return;
        }

        transform.position = rb.worldCenterOfMass;
	}
}
