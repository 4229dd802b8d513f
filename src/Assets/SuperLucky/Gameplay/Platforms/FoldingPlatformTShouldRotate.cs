/*
 * Drives a folding platform through its Animator. After DelayBeforeStart it fires "Fold", and each
 * AnimTriggerFoldComplete call flips the up/down state, waits UpTime or DownTime, then fires
 * "Fold" again, so the platform keeps cycling. When ShouldRotate is set, a landing in the down
 * state also fires "Turn". In the editor it draws yellow and green lines showing the platform's
 * reach.
 */
using UnityEngine;
using System.Collections;

namespace Melbetix.Assets.SuperLucky.Gameplay.Platforms
{
	public class FoldingPlatformTShouldRotate : MonoBehaviour {

		[SerializeField] private float Speed = 1f;
		[SerializeField] private float UpTime = 2f;
		[SerializeField] private float DownTime = 1f;
		[SerializeField] private float DelayBeforeStart;
		[SerializeField] [Tooltip("Whether the object should turn 90 (deg) or not.")] private bool ShouldRotate;
		[SerializeField] private bool DrawGizmos = true;

		Animator _myAnimator;
		bool _currentStateUp;
		/// <summary>
		/// Used only for the gizmo extents, not for any gameplay movement.
		/// </summary>
		float _tileWidth = 4.5f;

		// Use this for initialization
		void Start () 
		{
			_myAnimator = GetComponent<Animator>();

			if (_myAnimator != null)
			{
				_myAnimator.SetFloat("Speed", Speed);
			}

			StartCoroutine(WaitForStart());
		}

		IEnumerator WaitForStart()
		{
			
			yield return new WaitForSeconds(DelayBeforeStart);

			if (_myAnimator != null)
			{
				_myAnimator.SetTrigger("Fold");
			}


		}

		/// <summary>
		/// Each call toggles _currentStateUp before FoldDelay reads it, so the wait is UpTime right
		/// after the platform becomes up and DownTime right after it becomes down.
		/// </summary>
		void AnimTriggerFoldComplete()
		{
			_currentStateUp = !_currentStateUp;
			StartCoroutine(FoldDelay());

			if (ShouldRotate && _myAnimator != null && !_currentStateUp)
			{
				_myAnimator.SetTrigger("Turn");
			}
		}

		IEnumerator FoldDelay()
		{
			if (_currentStateUp)
			{
				yield return new WaitForSeconds(UpTime);
			}
			else
			{
				yield return new WaitForSeconds(DownTime);
			}

			if (_myAnimator != null)
			{
				_myAnimator.SetTrigger("Fold");
			}

		}

		void OnDrawGizmos()
		{
			if (DrawGizmos)
			{
				Vector3 start = Vector3.zero;
				Vector3 end = Vector3.zero;

				// With a local z scale of 1 the offset is 2 * 4.5 + 2.25 = 11.25, so the line runs
				// from z = 11.25 to z = -11.25, two and a half tile widths on each side of the
				// pivot.
				start.z += 2.0f * (_tileWidth * transform.localScale.z) + (_tileWidth * transform.localScale.z / 2);
				end.z -= 2.0f * (_tileWidth * transform.localScale.z) + (_tileWidth * transform.localScale.z / 2);

				Gizmos.color = Color.yellow;
				Gizmos.matrix = transform.localToWorldMatrix;
				Gizmos.DrawLine(start, end);

				if (ShouldRotate)
				{
					start = Vector3.zero;
					end = Vector3.zero;

					start.x += 2.0f * (_tileWidth * transform.localScale.x) + (_tileWidth * transform.localScale.x / 2);
					end.x -= 2.0f * (_tileWidth * transform.localScale.x) + (_tileWidth * transform.localScale.x / 2);

					Gizmos.color = Color.green;
					Gizmos.matrix = transform.localToWorldMatrix;
					Gizmos.DrawLine(start, end);
				}
			}


		}

	
	}

}
