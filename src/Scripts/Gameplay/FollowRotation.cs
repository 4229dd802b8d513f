/*
 * Copies Other's world rotation onto this object every frame while Other is set.
 */
using UnityEngine;

public class FollowRotation : MonoBehaviour
{	
	public Transform Other;
	
	void Update()
	{
		if (Other != null)
		{
			transform.rotation = Other.rotation;
		}
	}
}
