/*
 * Carries bodies resting on this collider along GroundDeltaPerSecond, turned into world space, on
 * every physics step of contact. Kinematic bodies are pushed and moved directly. The player, while
 * rolling, instead hands that velocity to its rolling motor. Start also passes the local delta to
 * a SurfaceModifier.
 */
using UnityEngine;
using Melbetix.SuperLucky.Gameplay.Player;

public class ConveyorBelt : MonoBehaviour
{
	public Vector3 GroundDeltaPerSecond;
	public SurfaceModifier Modifier;
	public Vector3 WorldDelta = new Vector3();

	#region Private Methods

	private void OnCollisionStay(Collision collision)
	{
		var isPlayer = collision.rigidbody != null && collision.rigidbody.CompareTag("Player");
		var player = Melbetix.SuperLucky.Gameplay.Player.PlayerController.Instance;
		var isRolling = player.ControllerState == PlayerControllerState.Rolling;
		var isKinematic = collision.rigidbody != null && collision.rigidbody.isKinematic;

		var point = collision.contacts[0];

		// Recomputed on every contact so that the belt's current rotation is used.
		WorldDelta = transform.rotation * GroundDeltaPerSecond;

		if (isKinematic)
		{
			var rigidBodyVelocity = collision.rigidbody.GetPointVelocity(point.point);
			// The impulse is a tenth of mass times the velocity gap; a delta of (2,0,0) on a
			// resting body of mass 5 gives (1,0,0).
			var impulse = (WorldDelta - rigidBodyVelocity) * collision.rigidbody.mass * 0.1f;
			collision.rigidbody.AddForceAtPosition(impulse, point.point, ForceMode.Impulse);
			// Moves the body by one physics step of belt travel.
			collision.rigidbody.MovePosition(collision.rigidbody.position + (WorldDelta * Time.fixedDeltaTime));
		}
		else if (isPlayer && isRolling)
		{
			var			motor = HelperFunctions.FindComponentUpwards<PlayerRollingMotor>(collision.collider, false);
			UpdateRollingMotor(motor);
		}
	}

	private void UpdateRollingMotor(PlayerRollingMotor motor)
	{
		if (motor != null)
		{
			motor.CurrentConveyorVelocity = WorldDelta;
		}
	}

	private void Start()
	{
		if (Modifier == null) 
			Modifier = GetComponent<SurfaceModifier>();
		if (Modifier != null)
		{
			Modifier.DeltaPerSecond = GroundDeltaPerSecond;
		}
	}

	#endregion
}
