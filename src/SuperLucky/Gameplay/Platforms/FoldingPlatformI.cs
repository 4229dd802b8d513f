/*
 * Loops a platform's "Move" animation with pauses between runs. After InitialDelay it fires
 * "Move", then the animation events StartAnimationEvent and EndAnimationEvent take turns through
 * the DoEndAnimationEvent flag, each scheduling a pause of DownTime or UpTime before the next
 * "Move". When DisableCollisionWhileRaising is set, the listed colliders are switched off at a
 * start event and back on at the matching end event.
 */
using System.Collections;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Platforms
{
	public class FoldingPlatformI : MonoBehaviour
	{
		[SerializeField] private float Speed = 1f;
		[SerializeField] private float UpTime = 2f;
		[SerializeField] private float DownTime = .5f;
		[SerializeField] private float InitialDelay;
		[SerializeField] private bool DisableCollisionWhileRaising;
		[SerializeField] private Collider[] CollidersToDisable;

		private Animator _myAnimator;
        
		/// <summary>
		/// Starting as true means the first start event only turns the colliders off, and the first
		/// end event schedules the UpTime pause and clears the flag for the next start event.
		/// </summary>
		private bool DoEndAnimationEvent = true;
        
		private void Start()
		{
			_myAnimator = GetComponent<Animator>();

			if (_myAnimator != null) _myAnimator.SetFloat("Speed", Speed);

			StartCoroutine(InitialPause());
		}

		private void StartAnimationEvent()
		{
			if (!DoEndAnimationEvent) {
				StartCoroutine(PauseAnimation(DownTime));
				DoEndAnimationEvent = !DoEndAnimationEvent;
			} else if (DisableCollisionWhileRaising)
				ActivateColliders(false);
		}

		private void EndAnimationEvent()
		{
			if (DoEndAnimationEvent) {
				StartCoroutine(PauseAnimation(UpTime));
				DoEndAnimationEvent = !DoEndAnimationEvent;
				if (DisableCollisionWhileRaising) ActivateColliders(true);
			}
		}

		private IEnumerator InitialPause()
		{
			yield return new WaitForSeconds(InitialDelay);
			PlayAnimation();
		}

		private IEnumerator PauseAnimation(float PauseTime = 0f)
		{
			// The pause shrinks as Speed grows, e.g. an UpTime of 2 with Speed 2 waits 1 second.
			yield return new WaitForSeconds(PauseTime / Speed);
			PlayAnimation();
		}

		private void PlayAnimation()
		{
			if (_myAnimator != null) _myAnimator.SetTrigger("Move");
		}
		
		// Collider Enable/Disable Functions
		
		private void ActivateColliders(bool status)
		{
			// Null entries in the array are skipped, so gaps in the inspector list are allowed.
			for (int i = 0; i < CollidersToDisable.Length; i++)
			{
				Collider Collider = CollidersToDisable[i];
				if (Collider != null)
				{
					Collider.enabled = status;
				}
			}
		}
	}
}
