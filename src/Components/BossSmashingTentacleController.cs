/*
 * Drives a tentacle that tracks the player over the nearest boulder-spawn platform, smashes down,
 * then rises and hides, as a per-frame state machine. DoBossAction wakes it from Hiding or Hidden
 * into Waiting. Update hands each frame to one step method, which moves _lastTargetPosition and
 * may advance State, then places the tip on that point. _nextAction is shared between states: it
 * is the attack time while Waiting, NaN from the backswing until the smash lands, and then the
 * time the rise may begin.
 */
using System;
using UnityEngine;
using Melbetix.Unity.Events;
using Melbetix.Unity.Audio;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.Player;

/// <summary>
/// Per-phase tuning: hit delays are seconds drawn between Min and Max, SpeedMultiplier scales every
/// vertical move, and BombSpawnDistance gives the range sent with each boulder.
/// </summary>
[Serializable]
public class BossTentacleControllerSettings
{
    public float MinDelayBetweenHits = 4;
    public float MaxDelayBetweenHits = 6;
    public float SpeedMultiplier = 1;
    public RangeValue BombSpawnDistance = new RangeValue(10, 15);
    public bool CanBreakPlatforms = true;
}

public class BossSmashingTentacleController : BossPhaseAction<BossTentacleControllerSettings> {
    public enum TentacleState
    {
        Waiting,
        Backswing,
        Falling,
        Rising,
        Hiding,
        Hidden
    }

    public Animator Animator;
    [SerializeField] Transform _hidePosition;
    [SerializeField] Transform _smashHeight;
    [SerializeField] Transform _smashLandHeight;
    [SerializeField] Transform _end;
    /// <summary>
    /// Every comparison with NaN is false, so while this is NaN the time checks in Waiting and
    /// Falling stay closed until OnTentacleSmash sets a real time.
    /// </summary>
    [SerializeField] float _nextAction;
    [SerializeField] GameObject _boulderGameObject;
    [SharedTrigger(VisualLinkType.Trigger)]
    public string SpawnBoulderTriggerName = "piggy_launch";
    [SharedTrigger(VisualLinkType.Signal)]
    public string RangeSignalName = "piggy_area_range";
    float _nextTremble;
	float _lastStateChange;
    Vector3 _lastTargetPosition;
    Vector3 _lagPosition;
    float _initialY;
    float _targetY;

    Vector3 _trembleOffsetTarget;
    Vector3 _trembleOffset;

	[AudioEvent]
	public string MoveSound = "Glorp_FrontTent_WaterMove";

    [SerializeField] float _positionLerp = 2;
	[SerializeField] float _positionLerpAcceleration = 2;
    [SerializeField] float _fallSpeed = 10;
    [SerializeField] float _riseSpeed = 4;
    [SerializeField] float _closingDistance = 0.2f;
    [SerializeField] float _riseDelay = 3;
    [SerializeField] float _hiddenDistance = 10;
    [SerializeField] float _maximumSmashDistance = 6;
    [SerializeField] float _trembleMagnitude = 0.25f;
    [SerializeField] float _trembleLerpSpeed = 8;
    [SerializeField] float _trembleInterval = 0.1f;
    [SerializeField] float _trembleWarningDuration = 1;
    [SerializeField] float _maximumMoveRadiusFromAnchor = 3;
    [SerializeField] TentacleState _state = TentacleState.Hiding;

    /// <summary>
    /// Smoothing rate used while Waiting and Hiding. It ramps up from zero after a state change, so
    /// tracking starts gently.
    /// </summary>
    float _currentPositionLerp;
    KillPlayerOnHit _killPlayerOnHit;
    /// <summary>
    /// Enables the child KillPlayerOnHit. It is on from the backswing through the fall, off once
    /// the landing height is reached, and on again while rising.
    /// </summary>
    bool _shouldHurtPlayer;

    LoopingEffect _moveLoop;

    public TentacleState State
    {
        get
        {
            return _state;
        }
        set
        {
            if(_state != value)
            {
                _state = value;
                // The change time feeds the falling speed, which grows with time spent in Falling.
                _lastStateChange = Time.time;
                OnStateChange();
            }
        }
    }

    /// <summary>
    /// Looks for a sibling named Breakable under the given transform's parent. After half a second
    /// it becomes a free rigid body of mass 100 with a random spin and no colliders. Returns
    /// whether one was found, so callers can play another effect instead.
    /// </summary>
    public static bool SmashBreakable(Transform child)
    {
        if (child.parent != null)
        {
            Transform breakable = child.parent.Find("Breakable");
            if (breakable != null)
            {
                // Shake it first, then after a delay let it break loose and fall off on its own.
                StaticCoroutine.Do(()=> 
                {
                    HelperFunctions.ToggleAllColliders(breakable, false);

                    Rigidbody breakableRB = HelperFunctions.EnsureComponent<Rigidbody>(breakable.gameObject);
                    breakableRB.mass = 100;
                    breakableRB.isKinematic = false;
                    breakableRB.angularVelocity = UnityEngine.Random.onUnitSphere;

                    breakable.gameObject.AddComponent<DestroyMeBelowDeathPlane>();
                    
                }, 0.5f);

                Go.to(breakable, 0.5f, new GoTweenConfig().shake(Vector3.one * 0.1f, GoShakeType.Position, 2, true));
                EffectUtil.PlayEffect(breakable, "BossPlat_Break", false);
                return true;
            }
        }

        return false;
    }
	
    /// <summary>
    /// Picks a new random offset of length _trembleMagnitude every _trembleInterval seconds and
    /// eases the applied offset toward it.
    /// </summary>
    void UpdateTremble()
    {
		if(Time.time > _nextTremble)
		{
			_nextTremble = Time.time + _trembleInterval;
            _trembleOffsetTarget = UnityEngine.Random.onUnitSphere * _trembleMagnitude;
		}

        _trembleOffset = Vector3.Lerp(_trembleOffset, _trembleOffsetTarget, _trembleLerpSpeed * Time.deltaTime);
    }

	void OnStateChange()
	{
        // Each state starts with no tremble, and the water-move loop sounds only while Waiting.
        _trembleOffsetTarget = _trembleOffset = Vector3.zero;
        if(State == TentacleState.Waiting)
        {
            _moveLoop.Play();
        }
        else
        {
            _moveLoop.Stop();
        }

        // Entering any state but Hiding restarts the smoothing ramp from zero.
        if(State != TentacleState.Hiding)
        {
            _currentPositionLerp = 0;
        }
	}

    /// <summary>
    /// Only the boulder-spawn point nearest the tip counts, and only within _maximumSmashDistance
    /// (squared, so 6 units compares against 36). A point with no breakable gets the slam effect.
    /// </summary>
    void SmashPlatform()
    {
       MappedTransform platform = MappedTransformDictionary.FindNearest("boulder_spawn", _end.position);
        if(platform != null)
        {
            if( (platform.transform.position - _end.position).sqrMagnitude < (_maximumSmashDistance * _maximumSmashDistance))
            {
                if (!SmashBreakable(platform.transform))
                {
                    EffectUtil.PlayEffect(this, "BossPlat_Slammed", false);
                }
            }
        }
    }

    void SpawnBoulder()
    {
        BossTentacleControllerSettings settings = CurrentSettings as BossTentacleControllerSettings;
        SharedTrigger.SendSignal(this, RangeSignalName, settings.BombSpawnDistance.RandomInRange, gameObject);
        SharedTrigger.Send(this, SpawnBoulderTriggerName, gameObject, ClockworkTriggerType.Manual);
    }

    void CalculateNextAttack()
    {
        BossTentacleControllerSettings settings = CurrentSettings as BossTentacleControllerSettings;
        if(settings != null)
        {
            // With the defaults the next attack comes 4 to 6 seconds from now. Without settings it
            // is 0, which is already past, so the attack is due at once.
            _nextAction = Time.time + UnityEngine.Random.Range(settings.MinDelayBetweenHits, settings.MaxDelayBetweenHits);
        }
        else
        {
            _nextAction = 0;
        }
    }

    protected override void Start()
    {
        base.Start();
        _lastTargetPosition = transform.position + transform.forward;
        // Falls back from the smash height to the tip, then to this object's own height.
        _initialY = _smashHeight != null ? _smashHeight.position.y : _end != null ? _end.position.y : transform.position.y;
        _lagPosition = _lastTargetPosition;
        CalculateNextAttack();
        _killPlayerOnHit = GetComponentInChildren<KillPlayerOnHit>();
        _moveLoop = LoopingEffect.Create(MoveSound, transform);
    }

    protected override void DoBossAction()
	{
        // Guards the 1000 / Time.deltaTime below against a zero frame time.
        if(Time.deltaTime <= 0)
        {
            return;
        }
		if(State == TentacleState.Hiding || State == TentacleState.Hidden)
		{
			State = TentacleState.Waiting;

            if (Animator != null)
            {
                Animator.SetBool("Active", true);
                MappedTransform platform = MappedTransformDictionary.FindNearest("boulder_spawn", PlayerController.Instance.transform.position);
                Vector3 newTargetPosition = platform != null ? platform.transform.position : PlayerController.Instance.transform.position;
                newTargetPosition.y = _initialY;

                _lastTargetPosition = newTargetPosition;
                // Speed times frame time equals 1000 times the multiplier, so Y reaches _targetY
                // within this single call.
                UpdateMoveTowards(_targetY, 1000 / Time.deltaTime);
                
                Animator.ResetTrigger("Smash");
            }
			
		}

        // Runs on every call, so a repeated call while already Waiting pushes the attack back.
        CalculateNextAttack();
	}

	protected override void OnCancel()
	{
		if(State != TentacleState.Hidden)
        {
            State = TentacleState.Hiding;   
            if(Animator != null)
            {
                Animator.SetBool("Active", false);
            }
        }
	}

	/// <summary>
	/// Offset from the tip, or from this object if there is no tip, to the target, so adding it
	/// puts the tip on the target.
	/// </summary>
	Vector3 GetMoveOffset(Vector3 target)
	{
        return target - (_end != null ? _end.position : transform.position);
	}

	void UpdateWait()
	{
        _currentPositionLerp = Mathf.MoveTowards(_currentPositionLerp, _positionLerp, _positionLerpAcceleration * Time.deltaTime);
        

        MappedTransform platform = MappedTransformDictionary.FindNearest("boulder_spawn", PlayerController.Instance.transform.position);
        // Follows the player but stays within _maximumMoveRadiusFromAnchor of the nearest spawn
        // point, on its Z line and at resting height. With a platform at x 0 and the player at x
        // 5, the goal is x 3.
        Vector3 newLastTargetPosition = (platform != null ? Vector3.MoveTowards(platform.transform.position, PlayerController.Instance.transform.position, _maximumMoveRadiusFromAnchor) : PlayerController.Instance.transform.position);
        newLastTargetPosition.y = _initialY;
        if(platform != null)
        {
            newLastTargetPosition.z = platform.transform.position.z;
        }

        _lastTargetPosition = Vector3.Lerp(_lastTargetPosition, newLastTargetPosition, _currentPositionLerp * Time.deltaTime);
		// Trembles as a warning during the last _trembleWarningDuration seconds before the attack.
		if(Time.time > (_nextAction - _trembleWarningDuration))
		{
			UpdateTremble();
		}
        if(Time.time > _nextAction)
        {
            // The attack starts only once the smoothed track is within 1 unit of its goal, so a
            // moving player can delay it past _nextAction.
            if( (newLastTargetPosition - _lastTargetPosition).sqrMagnitude < (1*1) ) 
            {
                State = TentacleState.Backswing;
            }
        }
	}

    /// <summary>
    /// Moves only the Y of the track, at speed times SpeedMultiplier per second, and reports
    /// arrival within _closingDistance.
    /// </summary>
    bool UpdateMoveTowards(float target, float speed)
    {
        speed *= CurrentSettings.SpeedMultiplier;
        _lastTargetPosition.y = Mathf.MoveTowards(_lastTargetPosition.y, target, speed * Time.deltaTime);
        return Mathf.Abs(_lastTargetPosition.y - target) < _closingDistance;
    }

    /// <summary>
    /// Lasts one frame: it starts the smash animation, arms the hit, and sets _nextAction to NaN so
    /// the smash is handled once.
    /// </summary>
    void UpdateBackswing()
    {
		State = TentacleState.Falling;
        _nextAction = float.NaN;
        _shouldHurtPlayer = true;
        if (Animator != null)
        {
            Animator.SetTrigger("Smash");
            Animator.SetBool("Active",false);
        }
    }

    /// <summary>
    /// Acts only while Falling with _nextAction still NaN, so repeat calls for one smash do
    /// nothing. It schedules the rise, spawns a boulder unless a swamp_monster_bomb exists, may
    /// break the platform, and completes the boss action.
    /// </summary>
    void OnTentacleSmash()
    {
        if (State == TentacleState.Falling && float.IsNaN(_nextAction))
        {
            _nextAction = Time.time + _riseDelay;
            ObjectShake.DoShake(1.0f);

            if (UniqueTag.GetObject("swamp_monster_bomb") == null)
            {
                SpawnBoulder();
            }

            if (CurrentSettings.CanBreakPlatforms)
            {
                SmashPlatform();
            }
			
			FinishAction();
        }
    }

    void UpdateFalling()
    {
        _targetY = _smashLandHeight.position.y;
        // Fall speed grows with time spent falling. With gravity at -9.81, the default 10 reaches
        // about 14.9 after half a second, before SpeedMultiplier is applied.
        if (UpdateMoveTowards(_targetY, _fallSpeed + Mathf.Abs(Physics.gravity.y) * (Time.time - _lastStateChange)))
        {
            _shouldHurtPlayer = false;
            // Without an Animator, landing triggers the smash itself. With one, the rise also
            // waits for an animator state tagged Ready.
            if (float.IsNaN(_nextAction) && Animator == null)
            {
                OnTentacleSmash();
            }
            else if (Time.time > _nextAction)
            {
                if(Animator == null || Animator.GetCurrentAnimatorStateInfo(0).IsTag("Ready"))
                {
                    State = TentacleState.Rising;
                }
            }
        }
    }

    void UpdateRising()
    {
        _shouldHurtPlayer = true;
        // Speed scales with remaining height over fall depth, doubled and floored at 0.25. At the
        // bottom it is 4 × 2 = 8, halfway 4, and near the top 1.
        float speed = _riseSpeed * Mathf.Max(0.25f, 2 * (Mathf.Abs(_initialY - _lastTargetPosition.y) / Mathf.Abs(_initialY - _targetY)));
        if (UpdateMoveTowards(_initialY, speed))
        {
            if ( Animator == null || Animator.GetCurrentAnimatorStateInfo(0).IsTag("Ready") )
            {
                State = TentacleState.Hiding;
                CalculateNextAttack();
            }
        }
    }

    /// <summary>
    /// Eases the track toward the hide point and counts as Hidden within _hiddenDistance. It keeps
    /// easing while Hidden.
    /// </summary>
    void UpdateHiding()
    {
        _currentPositionLerp = Mathf.MoveTowards(_currentPositionLerp, _positionLerp, _positionLerpAcceleration * Time.deltaTime);
        Vector3 hidePosition = _hidePosition.position;
        _lastTargetPosition = Vector3.Lerp(_lastTargetPosition, hidePosition, _currentPositionLerp * Time.deltaTime);

        if (State == TentacleState.Hiding)
        {
            if( (hidePosition - _lastTargetPosition).sqrMagnitude < _hiddenDistance * _hiddenDistance)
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
	        case TentacleState.Falling:
	            UpdateFalling();
	            break;
	        case TentacleState.Rising:
	            UpdateRising();
	            break;
	        case TentacleState.Hiding:
	        case TentacleState.Hidden:
	            UpdateHiding();
	            break;
	        }
			// The tip goes onto the track, plus the tremble while Waiting.
			Vector3 targetPosition = transform.position + GetMoveOffset(_lastTargetPosition);
			if(State == TentacleState.Waiting)
			{
				targetPosition += _trembleOffset;
			}
			 
			_lagPosition = Vector3.Lerp(_lagPosition, targetPosition, Time.deltaTime);

			Vector3 moveDir = _lastTargetPosition - _lagPosition;
			moveDir.y = 0;

	        transform.position = targetPosition;
			if(_killPlayerOnHit != null)
			{
				_killPlayerOnHit.enabled = _shouldHurtPlayer;
			}
		}
    }

    void OnDrawGizmos()
    {
        VisualLinkManager.DrawOutputTrigger(SpawnBoulderTriggerName, this);
        VisualLinkManager.DrawOutputSignal(RangeSignalName, this);
    }
}
