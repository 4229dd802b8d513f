/*
 * Turns off every collider on this object and its children once, when the component starts.
 */
using UnityEngine;

namespace Melbetix.Assets.SuperLucky.Utilities 
{
public class DisableAllColliders : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
		Collider[] colliders = GetComponents<Collider>();
		foreach( var col in colliders )
		{
			col.enabled = false;
		}
			
		// This search also returns the object's own colliders, so those get disabled a second
		// time.
		colliders = GetComponentsInChildren<Collider>();
		foreach( var col in colliders )
		{
			col.enabled = false;
		}

        
	}
	
	}
}
