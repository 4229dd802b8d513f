/*
 * Moves the object back and forth along its right axis, centred on its starting local position,
 * over a total span of Length.
 */
using UnityEngine;
 
public class DebugMoveOnLine : MonoBehaviour {
	public float Length = 1f;
	public float Speed = 1f;
 
	private Vector3 _center;
	private float _theta;
 
	private void Start() {
		_center = transform.localPosition;
	}
 
	private void Update() {
		if (Length > 0) {
			// With Length 2 and Speed 1 the phase advances 1 radian per second, so one full sweep
			// takes about 6.28 seconds.
			_theta += Time.deltaTime * (Speed * 2 / Length);
			_theta = _theta % (float)(2 * System.Math.PI);
		}
 
		float xOffset = Mathf.Sin(_theta) * Length / 2;
 
		Vector3 targetPos = _center + xOffset * transform.right;
		transform.localPosition = targetPos;
	}
}
