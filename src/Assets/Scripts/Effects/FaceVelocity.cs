/*
 * Each frame, turns the object to face its Rigidbody's velocity, optionally rotated by Angle
 * degrees about Axis, and skips frames while speed is below about 0.32.
 */
using UnityEngine;

public class FaceVelocity : MonoBehaviour {

	public Vector3 Axis;
	public float Angle;

	private Rigidbody _body;

	private void Start() {
		_body = HelperFunctions.FindComponentUpwards<Rigidbody>(this, false);
	}

	private void Update() {
		if (_body == null) {
			return;
		}

		Vector3 vel = _body.velocity;

		if (vel.sqrMagnitude < 0.1f) {
			return;
		}

		Quaternion rot = Quaternion.LookRotation(vel);

		if (Angle != 0 && Axis.sqrMagnitude > 0) {
			rot *= Quaternion.AngleAxis(Angle, Axis);
		}

		transform.rotation = rot;
	}
}
