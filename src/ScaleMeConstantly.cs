/*
 * Resets the local scale to Scale every LateUpdate, overriding any change made earlier in the
 * frame.
 */
using UnityEngine;

public class ScaleMeConstantly : MonoBehaviour {

	public Vector3 Scale = Vector3.one*0.1f;

	void LateUpdate()
	{
		transform.localScale = Scale;
	}
}
