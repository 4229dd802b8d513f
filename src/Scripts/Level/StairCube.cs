/*
 * Moves an animator back and forth with a "Move" trigger and pauses between moves. Start sets the
 * speed and fires the first move after InitialDelay. After that, animation events schedule each
 * trigger and flip Forward, so the two events take turns.
 */
using UnityEngine;
using System.Collections;

namespace Melbetix.SuperLucky.Gameplay.Platforms
{
	public class StairCube : MonoBehaviour
	{
		[SerializeField]
		private float InitialDelay;
	
	    [SerializeField]
	    private float AnimationSpeed = 1f;
	
	    [SerializeField]
		private float UpTime = 2f;
	
		[SerializeField]
		private float DownTime = 1f;
	
		private Animator _myAnimator;
	    private bool Forward = true;
	
	    // Use this for initialization
	    private void Start()
	    {
	        _myAnimator = GetComponent<Animator>();
	        if (_myAnimator != null)
	        {
	            _myAnimator.speed = AnimationSpeed;
	        }
	
	        StartCoroutine(DelayBeforeMoving(InitialDelay));
	    }
	
		private void StartAnimationEvent()
		{
	        if (!Forward)
		    {
		        // Pauses are divided by the speed; for example, DownTime 1 at speed 2 waits 0.5
		        // seconds.
		        StartCoroutine(DelayBeforeMoving(DownTime / AnimationSpeed));
	            Forward = !Forward;
		    }
		}
	
		private void EndAnimationEvent()
		{
            // Acts only while Forward is true; flipping it hands the next pause to
            // StartAnimationEvent.
            if (Forward)
		    {
		        StartCoroutine(DelayBeforeMoving(UpTime / AnimationSpeed));
                Forward = !Forward;
            }
		}

	    private IEnumerator DelayBeforeMoving(float timeToWait)
	    {
	        yield return new WaitForSeconds(timeToWait);
	        if (_myAnimator != null)
	        {
	            _myAnimator.SetTrigger("Move");
	        }
	    }
	}
}
