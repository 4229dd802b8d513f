/*
 * Runs a tentacle that sweeps from one side anchor to the other, as a per-frame state machine.
 * DoBossAction enters Waiting, which picks a random side. Update runs one step method, then moves
 * the transform onto _lastTargetPosition. Reaching the first anchor flips the target to the far
 * side. It then waits in Backswing for the animator and sweeps at SwipeSpeed. Entering Hiding
 * finishes the boss action, and the tentacle retreats to the hide point after DelayBeforeHiding.
 */
using System;
using UnityEngine;
using Melbetix.Unity.Audio;
using Melbetix.SuperLucky.Gameplay.Player;

[Serializable]
public class BossSweepingTentacleControllerSettings
{
	public float SwipeSpeed = 8;
}

public class BossSweepingTentacleController : BossPhaseAction<BossSweepingTentacleControllerSettings> {
    public enum TentacleState
    {
        Waiting,
        Backswing,
        Swinging,
        Hiding,
        Hidden
    }

    public Transform LeftSweepPosition;
    public Transform RightSweepPosition;
    [SerializeField] Transform _hidePosition;
    [SerializeField] Transform _sweepPosition;
    public Animator Animator;
    /// <summary>
    /// Seconds between the end of the sweep and the start of the retreat, applied through
    /// _nextAction.
    /// </summary>
    public float DelayBeforeHiding = 0;
    
	float _nextAction;
    LoopingEffect _swipeLoop;
    Transform _targetAnchor;
    Vector3 _lastTargetPosition;
    float _targetY;

	[AudioEvent]
	public string SwipeSound = "Glorp_SwipeTent_SlideLP";

	public float MoveSpeed = 6;
	public float HideSpeed = 16;

    TentacleState _state = TentacleState.Hidden;
    public TentacleState State
    {
        get
        {
            return _state;
        }
        set
        {
            // Side effects run only on a real change, so calling DoBossAction while already
            // Waiting keeps the chosen anchor.
            if(_state != value)
            {
                _state = value;
                OnStateChange();
            }
        }
    }

   void OnStateChange()
    {
        // The boss action completes as soon as Hiding is entered, before the retreat begins.
        if(State == TentacleState.Hiding)
        {
			FinishAction();
			_nextAction = Time.time + DelayBeforeHiding;
            if (Animator != null)
            {
                Animator.SetBool("Active", false);
                Animator.SetBool("SwipingRight", false);
                Animator.SetBool("SwipingLeft", false);
            }

        }
        else if(State == TentacleState.Waiting)
        {
            // Either side is picked with equal odds.
            if (UnityEngine.Random.value < 0.5f)
            {
                _targetAnchor = LeftSweepPosition;
            }
            else
            {
                _targetAnchor = RightSweepPosition;
            }
        }
        else if (State == TentacleState.Swinging)
        {
            _swipeLoop.Play();
        }

        // The swipe loop sounds only while Swinging.
        if(State != TentacleState.Swinging)
        {
            _swipeLoop.Stop();
        }
    }

    protected override void Start()
    {
        base.Start();
        _lastTargetPosition = transform.position + transform.forward;
        _swipeLoop = LoopingEffect.Create(SwipeSound, transform);
    }

	protected override void OnCancel()
	{
		if(State != TentacleState.Hidden)
        {
            State = TentacleState.Hiding;
        }
        if(Animator != null)
        {
            Animator.SetBool("SwipingRight", false);
            Animator.SetBool("SwipingLeft", false);
            Animator.SetBool("Active", false);
            _swipeLoop.Stop();
        }
	}

    protected override void DoBossAction()
    {
        State = TentacleState.Waiting;

        if (Animator != null)
        {
            Animator.SetBool("Active", true);
        }
    }

    Vector3 GetMoveOffset(Vector3 target)
    {
        return target - transform.position;
    }

    Quaternion GetRotationFromAngle(float angle)
    {
        // Turns about world up by 180 plus the angle, so an angle of 0 faces away from world
        // forward.
        return Quaternion.AngleAxis(180 + angle, Vector3.up);
    }

    /// <summary>
    /// Steps at most speed times frame time from the current position and counts as arrived within
    /// about 0.32 units, a squared distance under 0.1.
    /// </summary>
    bool UpdateMoveTo(Vector3 targetPosition, float speed)
    {
        _lastTargetPosition = Vector3.MoveTowards(transform.position, targetPosition, speed * Time.deltaTime);
        if ((targetPosition - _lastTargetPosition).sqrMagnitude < 0.1f)
        {
            return true;
        }
        return false;
    }

    void UpdateWait()
    {
		if(UpdateMoveTo(_targetAnchor.position, MoveSpeed))
		{
            // On arrival the target flips to the far anchor, which ends the sweep, and the
            // animator flag names the sweep direction.
            if(_targetAnchor == LeftSweepPosition)
            {
                _targetAnchor = RightSweepPosition;
                if (Animator != null)
                    Animator.SetBool("SwipingRight", true);
            }
            else
            {
                _targetAnchor = LeftSweepPosition;
                if (Animator != null)
                    Animator.SetBool("SwipingLeft", true);
            }

            State = TentacleState.Backswing;
            EffectUtil.PlayEffect(Boss, "Glorp_Vox_SwipePre", false);
		}
    }

    void UpdateBackswing()
    {
        if (Animator != null)
        {
            // Waits for an animator state tagged Ready. Without an Animator the swing begins on
            // the next frame.
            if (Animator.GetCurrentAnimatorStateInfo(0).IsTag("Ready"))
			{
				State = TentacleState.Swinging;
			}
        }
		else
		{
		    State = TentacleState.Swinging;
		}
    }

    void UpdateSwing()
    {
        // Sweep speed comes from the phase settings, not MoveSpeed.
        if(UpdateMoveTo(_targetAnchor.position, CurrentSettings.SwipeSpeed))
        {
			State = TentacleState.Hiding;
            if(Animator != null)
            {
                Animator.SetBool("SwipingRight", false);
                Animator.SetBool("SwipingLeft", false);
            }
        }
    }

    void UpdateHiding()
    {
        // Does nothing while Hidden or until DelayBeforeHiding has passed.
        if (Time.time > _nextAction && State == TentacleState.Hiding)
        {
            if (UpdateMoveTo(_hidePosition.position, HideSpeed))
			{
				State = TentacleState.Hidden;
			}
        }
        
    }
    void Update()
    {
		if(PlayerController.Instance != null)
		{
	        switch (State)
	        {
	        case TentacleState.Waiting:
	            UpdateWait();
	            break;
	        case TentacleState.Backswing:
	            UpdateBackswing();
	            break;
	        case TentacleState.Swinging:
	            UpdateSwing();
	            break;
	        case TentacleState.Hiding:
	        case TentacleState.Hidden:
	            UpdateHiding();
	            break;
	        }

	        // The offset is the track minus the current position, so the transform lands exactly
	        // on _lastTargetPosition.
	        Vector3 moveOffset = GetMoveOffset(_lastTargetPosition);
	        transform.position += moveOffset;
		}
    }
}
