/*
 * Each LateUpdate, takes the rotation the object had at Start, carries it along with the parent's
 * current rotation, and tilts it about Axis by exactly the angle between its forward vector and
 * world down, so forward ends up pointing as far downward as that axis allows.
 */
using UnityEngine;

public class FaceLocalDown : MonoBehaviour
{
	public Vector3 Axis = Vector3.right;

	private Quaternion _baseRotation;

	private void Start()
	{
		_baseRotation = base.transform.localRotation;
	}

	private void LateUpdate()
	{
		// Uses the local rotation captured at Start rather than the current one, so the previous
		// frame's tilt never accumulates.
		Quaternion rotation = ((base.transform.parent == null) ? _baseRotation : (base.transform.parent.rotation * _baseRotation));
		Vector3 forward = rotation * Vector3.forward;
		float angleToDown = Vector3.Angle(forward, Vector3.down);
		// Axis is applied in the rotated frame, so it is a local axis of the rest orientation.
		Quaternion positiveTilt = rotation * Quaternion.AngleAxis(angleToDown, Axis);
		Quaternion negativeTilt = rotation * Quaternion.AngleAxis(0f - angleToDown, Axis);
		// Both tilt directions are tried and the one whose forward has the lower y wins; e.g. with
		// forward horizontal the angle is 90°, one tilt gives y = -1 and the other y = +1, so the
		// first is kept.
		rotation = (((positiveTilt * Vector3.forward).y < (negativeTilt * Vector3.forward).y) ? positiveTilt : negativeTilt);
		base.transform.rotation = rotation;
	}
}
