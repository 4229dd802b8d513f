/*
 * Stores one camera configuration as a Unity ScriptableObject asset. It holds only serialized
 * fields with default values and has no behavior of its own, so what each setting does depends on
 * the code that reads it.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Camera
{
	/// <summary>
	/// Adds an entry to the Unity Assets &gt; Create menu, so instances of these settings can be
	/// made as asset files.
	/// </summary>
	[CreateAssetMenu]
	public class FlatScreenCameraSettings : ScriptableObject
	{
		[Tooltip("Camera will track player's movement when not grounded while true.")]
		public bool IgnoreGroundedOverride;

		[Tooltip("Player will be unable to control Lucky while in this zone.")]
		public bool LocksPlayerControl;

		[Tooltip("Camera will move 1:1 with Lucky")]
		public bool IsFixedToPlayer;

		[Tooltip("How offset the Audio Listener should be (+ away from camera / - closer to camera)")]
		public float ListenerOffsetFromCamera;

		public CameraMotor.CameraMode CameraModeSetting;

		[Header("Axis Mode Options")]
		[Tooltip("Camera will follow this vector at the location determined by the desired offset, angle, and viewport")]
		public Vector3 Axis;

		[Tooltip("Enable depth-of-field post processing effect?")]
		public bool EnableDof;

		public bool HeadLookDisabled;

		[Tooltip("Should player be able to modify horizontal orbit with right stick?")]
		public bool FixedOrbit;

		[Tooltip("If fixed orbit, what is the horizontal orbit parameter [-30,30]")]
		public float FixedOrbitParam;

		public bool FixedPitch;

		public bool IgnoreLeading;

		public bool IgnoreXLeading;

		public bool IgnoreAnimationFov;

		[Tooltip("Where we want the character (by default) on the screen. This is the foot position.")]
		public Vector2 DesiredCharacterViewportPosition = new Vector2(0.5f, 0.25f);

		[Tooltip("Minimum screen bounds for showing character.")]
		public Vector2 MinScreenBounds = new Vector2(0.3f, 0.2f);

		[Tooltip("Maximum screen bounds for showing character.")]
		public Vector2 MaxScreenBounds = new Vector2(0.7f, 0.6f);

		/// <summary>
		/// The default range is symmetric, from -1.5 to 1.5.
		/// </summary>
		public float ZOffsetMax = 1.5f;

		public float ZOffsetMin = -1.5f;

		[Tooltip("How far away we want to follow the character.")]
		public float OffsetFromCharacter = 14f;

		[Tooltip("Default angle for looking at the character.")]
		public float DesiredCameraAngle = 10f;

		[Tooltip("How fast the camera's velocity can accelerate.")]
		public float PositionalSpeedAcceleration = 24f;

		[Tooltip("Maximum speed the camera can travel.")]
		public float MaximumPositionalSpeed = 12f;

		[Tooltip("Take 1/BlendCameraLerpSpeed time to transition between settings")]
		public float BlendCameraEntranceLerpSpeed = 0.25f;

		public float Fov = 48f;

		public bool EnableScreenShake = true;

		[Tooltip("If fixed pitch, 2 = topdown, 0 = headlook, 1 = neutral ... [0,2]")]
		public float FixedPitchParam = 0.5f;
	}
}
