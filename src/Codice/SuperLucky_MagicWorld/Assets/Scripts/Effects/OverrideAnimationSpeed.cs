using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
	/// <summary>
	/// Component is used to handle changing speed of the animator.
	/// </summary>
	public class OverrideAnimationSpeed : MonoBehaviour
	{
		/// <summary>
		/// The speed for the animator to play at. 1 = default speed, 0.5 = half speed
		/// </summary>
		[SerializeField] private float _speed;

		/// <summary>
		/// Our attached animator
		/// </summary>
		[SerializeField] private Animator _myAnimator;

		/// <summary>
		/// Used to smooth between the current animator speed and the new speed. -1 = instant transition
		/// </summary>
		[SerializeField] private float _smoothTime;

		//Sets the animator's speed when enabled
		void OnEnable()
		{
			// Stopping any running transition first keeps two coroutines from writing the animator
			// speed at the same time.
			StopAllCoroutines();
			StartCoroutine(SetSpeed(_speed, _smoothTime));
		}

		/// <summary>
		/// Allows us to switch the animator's speed at any time.
		/// </summary>
		/// <param name="newSpeed"></param>
		public void SetAnimSpeed(float newSpeed)
		{
			StopAllCoroutines ();
			StartCoroutine (SetSpeed (newSpeed, _smoothTime));
		}

		/// <summary>
		/// This method sets the animators speed with a smooth transition between the current animator speed and the new speed
		/// </summary>
		/// <param name="newSpeed"></param>
		/// <param name="smoothTime"></param>
		/// <returns></returns>
		IEnumerator SetSpeed(float newSpeed, float smoothTime = 0.0f)
		{
			if (_myAnimator != null)
			{
				// The blend starts from the speed at the moment of the call, so an interrupted
				// transition carries on from wherever it had got to.
				var currentSpeed = _myAnimator.speed;
				var currentTime = 0.0f;
				// A zero or negative smoothTime, including -1, applies the new speed at once.
				if (smoothTime > 0.0f)
				{
					while (true)
					{
						var lerpValue = 0.0f;
						currentTime += Time.deltaTime;
						if (currentTime > 0.0)
						{
							lerpValue = (currentTime / smoothTime);
						}

						// Lerp clamps its factor to 0..1, so the final frame lands exactly on
						// newSpeed. With smoothTime 0.5 and 0.2 s frames, the factor runs 0.4,
						// 0.8, then 1.2 clamped to 1.
						_myAnimator.speed = Mathf.Lerp(currentSpeed, newSpeed, lerpValue);
						if (currentTime >= smoothTime)
						{
							break;
						}

						yield return null;
					}
				}
				else
				{
					_myAnimator.speed = newSpeed;
				}
			}
		}
	}
}
