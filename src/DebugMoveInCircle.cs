/*
 * Moves the object along an ellipse around its starting local position, in the plane of its right
 * and forward axes. It can also bob along its up axis as a sine wave.
 */
using UnityEngine;
 
public class DebugMoveInCircle : MonoBehaviour {
	public float Radius = 1f;
	public float RadiusY = -1f;
	public float Speed = 1f;
	public float HeightAmplitude;
	public float HeightTime;
	private float _radius;
 
	private Vector3 _center;
	private float _theta;
	private float _omega; // uh, our actual up.
 
	private void Start() {
		_center = transform.localPosition;
		// A negative RadiusY gives a circle.
		if (RadiusY < 0) RadiusY = Radius;
		_radius = Mathf.Sqrt((Radius * Radius + RadiusY * RadiusY) / 2);
	}
 
	private void Update() {
		if (Radius < 0 || RadiusY < 0) {
			return;
		}
		// The rate divides Speed by the quadratic mean of the two radii so it is roughly a linear
		// speed; Radius 3 and RadiusY 4 give a mean of about 3.54.
		_radius = Mathf.Sqrt((Radius * Radius + RadiusY * RadiusY) / 2);
		if (_radius > 0) {
			_theta += Time.deltaTime * (Speed / _radius);
			_theta = _theta % (float)(2 * System.Math.PI);
		}
 
		float xOffset = Mathf.Sin(_theta) * Radius;
		float yOffset = Mathf.Cos(_theta) * RadiusY;
 
		Vector3 targetPos = _center + xOffset * transform.right + yOffset * transform.forward;
		// The bob runs only when both amplitude and period are positive, and it completes one
		// cycle every HeightTime seconds.
		if (HeightAmplitude > Mathf.Epsilon && HeightTime > Mathf.Epsilon) {
			_omega += Time.deltaTime * Mathf.PI * 2 / HeightTime;
			_omega = _omega % (float)(2 * System.Math.PI);
 
			float heightOffset = HeightAmplitude * Mathf.Sin(_omega);
			targetPos += heightOffset * transform.up;
		}
		transform.localPosition = targetPos;
	}
}
