using UnityEngine;
using Melbetix.SuperLucky.Input;

/// <summary>
/// Steers the balloon with the left stick relative to the camera, leans it by its speed and turns
/// it to face where it moves.
/// </summary>
public class MetamapBalloonController : MonoBehaviour {
	// Tilt in degrees. Larger values will produce larger tilting. 
	public float MaximumTilt = 30.0f;

	// Tilt per unit of speed
	public float TiltPerUnitOfSpeed = 2.0f;

	// Acceleration as percent of velocity.
	public float Acceleration = 2.0f;

	// Max speed in units/sec.
	public float MaxSpeed = 2.0f;

	// Interpolation speed
	public float RotationLerp = 4.0f;

	// Cached input value from analog stick.
	private Vector2 _rawInput;

	// Input forwards/backwards/left/right in world space.
	private Vector3 _worldSpaceInput;
	private Vector3 _velocity;

	void Update() {

		// Get input.
		_rawInput = GlobalInputManager.LeftStick.Value;
		_worldSpaceInput.Set(_rawInput.x, 0f, _rawInput.y);
		// Dead zone: a stick deflection below about 0.316 (sqrt of 0.1) counts as no input.
		if (_worldSpaceInput.sqrMagnitude < 0.1f) {
			_worldSpaceInput.Set(0f, 0f, 0f);
		}

		Vector3 facing = transform.position - Camera.main.transform.position;
		// Flattened so camera pitch doesn't tilt the input and the balloon keeps to the horizontal
		// plane.
		facing.y = 0f;
		Quaternion orientation = Quaternion.LookRotation(facing);
		_worldSpaceInput = orientation * _worldSpaceInput;

		Vector3 targetVelocity = _worldSpaceInput * MaxSpeed;



		// Handle all the balloon movement.
		_velocity = Vector3.MoveTowards(_velocity, targetVelocity, Acceleration * Time.deltaTime);

		// Calculate the tilt.
		var tilt = _velocity.magnitude * TiltPerUnitOfSpeed;

		// Calculate the target rotation, using the movement direction as the forward vector.
		var lookDir = _velocity;
		// Near zero velocity has no usable direction, so the balloon keeps its current flattened
		// heading when stopped.
		if (lookDir.sqrMagnitude < 0.0001f) {
			lookDir = transform.forward;
			lookDir.y = 0f;
		}
		var targetRot = Quaternion.LookRotation(lookDir);

		// Make the resultant vector lean backward a bit.
		targetRot *= Quaternion.AngleAxis(tilt, Vector3.right);

		// Finally apply this rotation.
		transform.rotation = Quaternion.Lerp(transform.rotation, targetRot, RotationLerp * Time.deltaTime);

		// Apply the movement.
		transform.position += _velocity * Time.deltaTime;
	}
}
