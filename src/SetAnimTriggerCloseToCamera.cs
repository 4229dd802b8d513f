/*
 * Fires AnimTrigger on Animator when the camera comes within CloseDistance, then waits Cooldown
 * seconds before it can fire again.
 */
using UnityEngine;
using Melbetix.SuperLucky.Camera;

public class SetAnimTriggerCloseToCamera : MonoBehaviour
{
	public float CloseDistance = 6.0f;
    public float Cooldown = 6.0f;
    public string AnimTrigger = "Interact";
    public Animator Animator;

    float _nextTrigger;

    void Start()
    {
        if(Cooldown > 0.0f)
        {
            _nextTrigger = -Cooldown;
        }
    }


	void Update()
	{
        if (Time.time < _nextTrigger) return;

        if (CameraMotor.Instance == null)
        {
            return;
        }

        if(Animator == null)
        {
            return;
        }

		// Comparing squared distances avoids a square root. The default of 6 compares against 36.
		float sqrDist = (CameraMotor.Instance.CameraTransform.position - transform.position).sqrMagnitude;

		if (sqrDist > CloseDistance * CloseDistance)
		{
			return;
		}
        
        // The cooldown restarts only when the trigger actually fires.
        _nextTrigger = Time.time + Cooldown;
        Animator.SetTrigger(AnimTrigger);
	}
}
