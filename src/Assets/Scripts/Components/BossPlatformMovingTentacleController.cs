/*
 * Drives a tentacle that, on a global request event and after a random delay, may travel to a push
 * position, drag a platform to one of three offsets along the world forward axis, and then retreat
 * to a hide position. Update advances a state machine that runs Idle, MovingToPush, Pushing,
 * Hiding and back to Idle, moving objects at _moveSpeed units per second. When an Animator is
 * assigned, the "Action" and "Reset" triggers and the "Gripped" and "Released" state tags gate
 * these transitions; without one, each step follows as soon as the movement arrives. Start
 * registers the handler and records the platform's starting position, which every push target is
 * measured from, and OnDisable removes the handler.
 */
using UnityEngine;
using Melbetix.Unity.Events;
using System;
using Melbetix.Unity.Audio;

public enum BossCraftingTentacleEvent
{
	MoveForwardAndSmash,
	MoveBackwardsAndSmash
}

public class BossPlatformMovingTentacleController : Element {
	private enum MoveState
	{
		Idle,
		MovingToPush,
		Pushing,
		Hiding
	}

    public Animator Animator;
    [SerializeField] private Transform _hidePosition;
    [SerializeField] private Transform _pushPosition;
    [SerializeField] private Transform _platformToMove;
	[SerializeField] private float _moveSpeed = 2;
	[SerializeField] private float _randomDelay = 1.5f;
	MoveState _state = MoveState.Idle;
    Vector3 _initialPosition;
    Vector3 _targetPosition;
    int _lastPosition;

	[AudioEvent]
	public string MoveSound = "BossPlat_Move";

	// Use this for initialization
	void Start () {
		GlobalEvents.Node.RegisterEventHandler<BossPlatformMovingTentacleRequestMoveEvent>(OnBossRequestMove);
        _targetPosition = _initialPosition = _platformToMove.position;
	}

    bool UpdateMoveTowards(Transform target, Vector3 position)
    {
        target.position = Vector3.MoveTowards(target.position, position, _moveSpeed * Time.deltaTime);
        // Counts as arrived once within about 0.32 units, because the squared-distance limit is
        // 0.1.
        return (position - target.position).sqrMagnitude < 0.1f;
    }

    bool UpdateMoveTowards(Vector3 position)
    {
        return UpdateMoveTowards(transform, position);
    }

    void UpdateHiding()
    {
        if(Animator != null)
        {
            if (!Animator.GetCurrentAnimatorStateInfo(0).IsTag("Released"))
            {
                return;
            }
        }
        if(UpdateMoveTowards(_hidePosition.position))
        {
            _state = MoveState.Idle;
        }
    }

	void UpdateMovingToPush()
	{
		if(UpdateMoveTowards(_pushPosition.position))
		{
            if (Animator == null || Animator.GetCurrentAnimatorStateInfo(0).IsTag("Gripped"))
            {
                _state = MoveState.Pushing;
				MelbetixAudio.PostEventAttached(MoveSound, transform, null);
            }
		}
	}

    void UpdatePushing()
    {
        // In this state the platform moves toward the chosen target, not the tentacle.
        if (UpdateMoveTowards(_platformToMove, _targetPosition))
        {
            _state = MoveState.Hiding;
            if (Animator != null)
            {
                Animator.SetTrigger("Reset");
            }
        }
    }

    // Update is called once per frame
    void Update () 
    {
		switch(_state)
		{
		case MoveState.MovingToPush:
			UpdateMovingToPush();
			break;
        case MoveState.Pushing:
            UpdatePushing();
            break;
        case MoveState.Hiding:
            UpdateHiding();
            break;
		}
	}

	void DoMove(BossPlatformMovingTentacleRequestMoveEvent e)
	{
		// Only an approach already in progress ignores requests; a request during Pushing or
		// Hiding is accepted and restarts the sequence.
		if(_state != MoveState.MovingToPush)
		{
			if(UnityEngine.Random.value < e.MoveChance)
			{
				// The integer overload of Range excludes its upper bound, so this draws -1 or 0. A
				// draw equal to the last position is bumped by one, so 1 appears only after a
				// repeated 0.
				int newPosition = UnityEngine.Random.Range(-1, 1);
				if(newPosition == _lastPosition)
				{
					newPosition++;
					if(newPosition > 1)
					{
						newPosition = -1;
					}
				}
				_lastPosition = newPosition;
                _initialPosition.y = _platformToMove.position.y;
                // For example, MoveAmount 3 and position -1 give a target 3 units behind the start
                // along world z, and position 0 returns the platform to its start.
                _targetPosition = _initialPosition + Vector3.forward * (float)newPosition * e.MoveAmount;
                _state = MoveState.MovingToPush;
                if (Animator != null)
                {
                    Animator.SetTrigger("Action");
                }
			}
		};
	}

	void OnDisable()
	{
		if(GlobalEvents.HasInstance)
		{
			GlobalEvents.Node.RemoveEventHandler<BossPlatformMovingTentacleRequestMoveEvent>(OnBossRequestMove);
		}
	}

	void OnBossRequestMove(BossPlatformMovingTentacleRequestMoveEvent e)
	{
		// If this event is sent from runtime modifier settings —
		// AND the BossPlatformMovingTentacleController is no longer in
		// the scene, return out.
		// This is the cleanest way I found to deal with the event bubbling up 
		// to the destroyed element. 		
		// This is not a perfect solution, but should work in all circumstances
		// where events are sent this late.
		if(this == null)
		{
			return;
		}

		// Waits a random time between 0 and _randomDelay seconds, and then DoMove decides whether
		// to move.
		HelperFunctions.DelayAction(this, 
										  ()=>
										  {
										  		DoMove(e);
										  }, 
									   UnityEngine.Random.value * _randomDelay);
	}
}
