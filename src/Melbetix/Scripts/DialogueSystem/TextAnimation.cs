/*
 * Asset describing how dialogue letters animate. It has an animation type, a primary axis and an
 * optional secondary axis, and each axis has its own intensity, speed, period and period offset in
 * degrees.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.DialogueSystem
{
	[CreateAssetMenu]
	public class TextAnimation : ScriptableObject
	{
		public TextAnimationType Type = TextAnimationType.Wave;
		
		[Tooltip("Primary axis of animation")]
		public AnimationAxis PrimaryAxis = AnimationAxis.Y;
		
		[Tooltip("Scales the distance traveled")]
		public float Intensity = 3f;

		[Tooltip("Scales the speed that the letters move (Doesn't effect distance traveled)")]
		public float Speed = 5;
		
		[Tooltip("Scales how quickly the Sin/Cos wave repeats")]
		public float Period = 5;
		
		public bool ReverseWaveDirection = false;

		[Tooltip("Offset of period in degrees")]
		public float PeriodOffset = 0f;

		[Tooltip("Secondary axis of animation")]
		public AnimationAxis SecondaryAxis = AnimationAxis.None;
		
		[Tooltip("Scales the distance traveled")]
		public float SecondaryIntensity = 3f;

		[Tooltip("Scales the speed that the letters move (Doesn't effect distance traveled)")]
		public float SecondarySpeed = 5;
		
		[Tooltip("Scales how quickly the Sin/Cos wave repeats")]
		public float SecondaryPeriod = 5;

		/// <summary>
		/// The default of 90 degrees, against the primary offset of 0, puts the secondary wave a
		/// quarter period behind or ahead of the primary one.
		/// </summary>
		[Tooltip("Offset of period in degrees")]
		public float SecondaryPeriodOffset = 90f;
		
		public enum TextAnimationType
		{
			None,
			Wave,
		}

		public enum AnimationAxis
		{
			None,
			X,
			Y,
			Z,
		}
	}
}
