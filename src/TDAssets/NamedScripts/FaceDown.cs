/*
 * Each LateUpdate, overwrites any rotation with a fixed 90° turn about world X.
 */
using UnityEngine;

public class FaceDown : MonoBehaviour
{
	private void LateUpdate()
	{
		base.transform.rotation = Quaternion.AngleAxis(90f, Vector3.right);
	}
}
