/*
 * Data-only asset holding tuning values for the VR camera, covering path following, speed scaling,
 * vertical limits, offsets and Z gain based on velocity.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Camera
{
	[CreateAssetMenu]
	public class VrCameraSettings : ScriptableObject
	{
		/// <summary>
		/// Public and serialized but hidden from the inspector, so designers can't edit it on the
		/// asset. Its default is 0.
		/// </summary>
		[HideInInspector]
		public float GainCameraProportion;

		public bool FollowPath;

		[SerializeField]
		[Tooltip("Camera will track player's movement when not grounded while true")]
		public bool IgnoreGroundedOverride;
		public float IPDScale = 1;
		public Vector3 SpeedScalar = new Vector3(1, 0.5f, 1);
		public float TargetSpeed = 1;
		public bool UseThrustMotor = true;
		/// <summary>
		/// The defaults span the entire float range, so neither vertical limit restricts anything
		/// until it is set.
		/// </summary>
		public float MaxY = float.MaxValue;
		public float MinY = float.MinValue;
		public Vector3 CameraBias = new Vector3(0, 2, -6);

		[Tooltip("Z Gain when player is moving towards the camera")]
		public bool ZGainEnabled = true;

		[SerializeField]
		[Tooltip("[ZGainEnabled must be true] How far the additional camera offset tries to be based on the player's velocity.")]
		public float ZGainPerUnitOfVelocity = .4f;

		public float MaxVelocity = 10f;
		public float CloseZ = 2f;
		public float Thrust = 10f;

		public Vector3 TargetOffset = new Vector3(0, 6, -9);
	}
}
