/*
 * Makes an NPC run straight away from its target on the horizontal plane, then walk back to its
 * start once the target is gone. While it moves, the waypoint is kept 2 units ahead along the
 * chosen direction. The return ends within SafeClosingDistance of the start, after which passive
 * behaviour resumes.
 */
using UnityEngine;

public class NPCFleeingController : NPCControllerElement
{
    public float SafeClosingDistance = 1f;
    private bool _hasFled = false;
    private Vector3 _initialPosition;

	// Use this for initialization
	void Start()
	{
        _initialPosition = transform.position;
	}

	public override void DoUpdate(float deltaTime)
	{
        if (NPC.Target != null || _hasFled)
        {
            // Get flee direction
            Vector3 fleeDirection;

            if (NPC.Target != null)
            {
                _hasFled = true;
                fleeDirection = transform.position - NPC.Target.transform.position;
            }
            else
            {
                fleeDirection = _initialPosition - transform.position;
            }

            fleeDirection.y = 0;

            // Inside that range the flag drops, but the motor still runs for this frame.
            if (NPC.Target == null && fleeDirection.sqrMagnitude < SafeClosingDistance * SafeClosingDistance)
            {
                _hasFled = false;
            }

            fleeDirection.Normalize();

            // Scale it to put it in the wall if it cannot run forward path
            fleeDirection *= 2.0f;

            NPC.Waypoint = transform.position + fleeDirection;
            NPC.ApplyMotor(deltaTime);
        }
        else
        {
            UpdatePassive(deltaTime);
        }
	}
}
