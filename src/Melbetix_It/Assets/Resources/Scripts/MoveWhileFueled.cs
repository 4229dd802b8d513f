/*
 * Moves a platform between a start point and an optional end point according to a fuel level, and
 * can also rotate it. Fuel comes either from a shared trigger, which adds FuelPerTrigger after
 * DelayBeforeMove, or from a shared signal value, and it drains over time. Each Update applies any
 * pending fuel and then calls Move. Move drives toward ForwardSpeed while fuel remains and toward
 * ReverseSpeed otherwise, eases the current speed, and steps toward the matching target. State
 * changes are announced as PlatformActionEvents and start or fade a looping move sound. Arrival
 * sends ReachedTargetTrigger.
 */
using UnityEngine;
using Melbetix.Unity.Events;
using Melbetix.SuperLucky.EditorHelpers;

public class MoveWhileFueled : Element {
	public float MaxFuel = 2;
	public float FuelLostPerSecond = 1;
	public float FuelPerTrigger = 1;

	[SharedTrigger(VisualLinkType.Trigger, false)]
	public string FuelTrigger;
	
	[SharedTrigger(VisualLinkType.Signal, false)]
	public string FuelSignal;
	public bool UseSignalInsteadOfFuel;
	
	public float DelayBeforeMove;

	public float ForwardSpeed = 4;
	/// <summary>
	/// This is negative so that the sign check on _currentSpeed in Move sends the platform back to
	/// StartTarget. Only the magnitude sets the size of each step.
	/// </summary>
	public float ReverseSpeed = -2;
	public float Acceleration = 4;
    public float RotationPerUnitOfSpeed = 0.0f;
    [Tooltip("If set to a positive amount, will make sure that it rotates exactly the given amount of degrees when it gets fueling")]
    public float ExactRotationOnFueling = 0.0f;
    public float CurrentSignal = 0;
	
    public Vector3 RotationAxis = Vector3.up;
	public Transform StartTarget;
	public Transform EndTarget;

	public string LoopingMoveSound;
    [Tooltip("This is how long the looping move sound will fade out before stopping.")]
    public float StopFadeDelay;
	public string ReachedTargetEffect;

	[SharedTrigger(VisualLinkType.Trigger, true)]
	public string ReachedTargetTrigger;
	public bool TriggerIsRepeatable;
    public float SendTriggerCooldown = 1.0f;
    private float _lastSend = -1.0f;

	public SpinOnTailSwipe Wingnut;
	public SpinOnTailSwipe GearToReverseWhileFalling;

    public GameObject objWhileMoving;
	
	private float _currentFuel;
    private float _currentSpeed;
    private bool _sentTrigger;
    
	private LoopingEffect _loopingMoveSound;
	
	private bool _wasFalling;
	private bool _wasMoving;
    
    /// <summary>
    /// Degrees of rotation still owed from the last fueling when ExactRotationOnFueling is
    /// positive. Move counts it down, and SetFuel refuses to fuel until it reaches 0.
    /// </summary>
    private float _currentRotationFuel;
    
    /// <summary>
    /// Set by the trigger callback and consumed in Update. If SetFuel returns early because
    /// rotation is still owed, the flag stays set and fueling is retried every frame.
    /// </summary>
    private bool _shouldFuel;

    private Rigidbody _rigidbody;
    private Transform _transform;

    void OnSignal(float signal) {
        CurrentSignal = signal;

        // 0.1 is a squared distance, so anything within about 0.32 units of an endpoint counts as
        // being there. Speed is zeroed so a new signal starts from rest.
        if (((_transform.position) - StartTarget.position).sqrMagnitude < 0.1f) {
            _currentSpeed = 0.0f;
        }
        
        if (EndTarget != null) {
            if ((_transform.position - EndTarget.position).sqrMagnitude < 0.1f) {
                _currentSpeed = 0.0f;
            }
        }
	}
	
	void OnFuelTrigger() {
		_shouldFuel = true;
	}

    void SetFuel() {
        
        // Only fuel while it's not turning
        if (ExactRotationOnFueling > 0.0f && _currentRotationFuel > 0.0f) {
            return;
        }

        // The flag is cleared before the delay so the same request is not queued again while the
        // delayed action waits.
        _shouldFuel = false;
        HelperFunctions.DelayAction(this, () => {
            _currentRotationFuel = ExactRotationOnFueling;
            // For example, with MaxFuel 2, FuelPerTrigger 1 and 1.5 fuel left, fuel becomes 2, not
            // 2.5.
            _currentFuel = Mathf.Min(_currentFuel + FuelPerTrigger, MaxFuel);
            if ((_transform.position - StartTarget.position).sqrMagnitude < 0.1f)
            {
                _currentSpeed = 0;
            }

            Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnFueled));
            if (objWhileMoving != null)
            {
                objWhileMoving.SetActive(true);
            }
        }, DelayBeforeMove);		
	}
	
	void Update()
	{
        if (_shouldFuel)
        {
            SetFuel();
        }		
		Move();
	}
	
	// Use this for initialization
	void Start () {
        _transform = transform;
        // Without a distinct start target, a marker is created at the current pose under the same
        // parent. This keeps the start point fixed while the platform moves.
        if (StartTarget == null || StartTarget == _transform)
        {
            StartTarget = new GameObject(name + "_Start").transform;
            StartTarget.position = _transform.position;
            StartTarget.rotation = _transform.rotation;

            if (_transform.parent != null)
            {
                StartTarget.parent = _transform.parent;
            }
        }

        // A target nested under this object would move with it, so it is reparented to this
        // object's parent.
        if (HelperFunctions.IsDeepChildOf(StartTarget, _transform)) {
			StartTarget.parent = _transform.parent;
		}
		
		if (EndTarget != null && HelperFunctions.IsDeepChildOf(EndTarget, _transform)) {
			EndTarget.parent = _transform.parent;
		}
		
		SharedTrigger.Listen(this, OnFuelTrigger, FuelTrigger);
		SharedTrigger.ListenForSignal(this, OnSignal, FuelSignal);

        if (SendTriggerCooldown > 0.0f)
        {
            // Starting one cooldown in the past lets the first arrival send its trigger even at
            // time 0.
            _lastSend = -SendTriggerCooldown;
        }

		if (Wingnut != null && EndTarget != null)
		{
			// The wingnut receives the unit direction from start to end.
			Wingnut.MovementAxis = (EndTarget.position - StartTarget.position).normalized;
		}

        _rigidbody = GetComponent<Rigidbody>();
	}

	/// <summary>
	/// Announces the start of movement and plays the looping sound, creating it on first use only.
	/// </summary>
	void StartedMoving() {	
		_wasMoving = true;
        Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnBeginMovement));
        Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnBeginMovementTranslation));

        if (!string.IsNullOrEmpty(LoopingMoveSound) && _loopingMoveSound == null) {
			_loopingMoveSound = LoopingEffect.Create(LoopingMoveSound, _transform);
		}

		if (_loopingMoveSound != null) {
			_loopingMoveSound.Play();
		}
	}
	
	/// <summary>
	/// OnStop, OnEndMovement and the sound fade happen on every arrival. The trigger, effect and
	/// OnReachedTarget fire only on the first arrival, unless TriggerIsRepeatable is set, and never
	/// more often than SendTriggerCooldown.
	/// </summary>
	void EndedMoving() {		
		_wasMoving = false;
        Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnStop));
        Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnEndMovement));
        if (_loopingMoveSound != null)
        {
            _loopingMoveSound.Stop(StopFadeDelay);
        }
        if (!_sentTrigger || TriggerIsRepeatable) {
            if (Time.time >= _lastSend + SendTriggerCooldown) {
                _sentTrigger = true;
                _lastSend = Time.time;
                SharedTrigger.Send(ReachedTargetTrigger, gameObject, ClockworkTriggerType.Manual);
                if (HelperFunctions.ShouldVisuallySimulate(this)) {
                    EffectUtil.PlayEffect(this, ReachedTargetEffect, attach:false);
                }
                Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnReachedTarget));
                if (objWhileMoving != null)
                {
                    objWhileMoving.SetActive(false);
                }
            }
        }
	}
	
	void Move() {
        if (UseSignalInsteadOfFuel) {
            // In signal mode the signal replaces fuel every frame, clamped at 0. Otherwise fuel
            // drains linearly: 1.5 fuel at 1 per second is empty after 1.5 seconds.
            _currentFuel = Mathf.Max(CurrentSignal, 0);
        } else {
            _currentFuel = Mathf.MoveTowards(_currentFuel, 0, FuelLostPerSecond*Time.deltaTime);
        }


        float targetSpeed = 0;
        
		Vector3 myPos = _transform.position;
		Vector3 endPos = EndTarget != null ? EndTarget.position : myPos;
		Vector3 startPos = StartTarget.position;

		// Without an EndTarget the translation logic is skipped. targetSpeed stays 0 and myPos
		// stays the current position, so only rotation can change.
		if (EndTarget != null) {
			if (_currentFuel > 0) {
				targetSpeed = ForwardSpeed;

				if (_wasFalling) {
					_wasFalling = false;
            		Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnEndFallingNoFuel));
				}
				if (_wasMoving) {
					if ((endPos - myPos).sqrMagnitude < 0.1f) {
						EndedMoving();
					}
				} else {
					if (EndTarget != null) {
						if ((endPos - myPos).sqrMagnitude > 0.1f) {
							StartedMoving();
						}
					}
				}
			} else {
				targetSpeed = ReverseSpeed;
                // This is true when the platform was not moving forward on the previous frame. In
                // that case a newly started fall begins from zero speed instead of keeping
                // leftover speed.
                bool stoppedAndReversing = false;
				if (_wasMoving) {
					_wasMoving = false;
                    Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnEndMovement));
                    Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnEndMovementTranslation));
				} else {
                    stoppedAndReversing = true;
                }
				
				// _wasFalling tracks the return trip. Arriving back at the start ends it with
				// OnStop and OnEndFallingNoFuel, fades the sound, and stops the reversed gear
				// spin.
				if (_wasFalling) {
					if ((startPos - myPos).sqrMagnitude < 0.1f) {
						_wasFalling = false;
	            		Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnStop));
	            		Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnEndFallingNoFuel));
						if (_loopingMoveSound != null) {
							_loopingMoveSound.Stop(StopFadeDelay);
						}
						
						if (GearToReverseWhileFalling != null)
						{
							GearToReverseWhileFalling.EndReverseSpin();
						}
					}
				} else  {
					if ((startPos - myPos).sqrMagnitude > 0.1f) {
                    	_wasFalling = true;					
                    	Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnBeginFallingNoFuel));
                        
                        if (stoppedAndReversing) {
                            _currentSpeed = 0.0f;
                        }                        
                        
                        if (!string.IsNullOrEmpty(LoopingMoveSound) && _loopingMoveSound == null) {
							_loopingMoveSound = LoopingEffect.Create(LoopingMoveSound, _transform);
						}

						if (_loopingMoveSound != null) {
							_loopingMoveSound.Play();
						}
						
						if (GearToReverseWhileFalling != null)
						{
							GearToReverseWhileFalling.StartReverseSpin();
                        }
					}
				}
			}

			// The sign of the current speed, not targetSpeed, picks the destination. When fuel
			// runs out, the platform keeps heading toward EndTarget while it slows down. For
			// example, from speed 4 with Acceleration 4 it reaches 0 after one second and only
			// then turns back.
			if (_currentSpeed > 0) {
				myPos = EndTarget.position;
			} else {
				myPos = StartTarget.position;
			}
		}

        _currentSpeed = Mathf.MoveTowards(_currentSpeed, targetSpeed, Acceleration*Time.deltaTime);


        // MoveTowards never overshoots the chosen target, even when a step is larger than the
        // remaining distance.
        _transform.position = Vector3.MoveTowards(_transform.position, myPos, Mathf.Abs(_currentSpeed) * Time.deltaTime);

        if (RotationPerUnitOfSpeed != 0) {
            float rotationSpeed = _currentSpeed;

            if (_currentRotationFuel > 0.0f) {

                // While rotation is still owed and no forward drive is active, rotation uses
                // ForwardSpeed anyway. A platform without an EndTarget treats this as the start of
                // movement.
                if (targetSpeed <= 0.0f)
                {
                    rotationSpeed = ForwardSpeed;
                    if (EndTarget == null && !_wasMoving)
                    {
                        StartedMoving();
                    }
                }
            }

            // Once the exact rotation is used up, rotation stops. Without an EndTarget, this
            // counts as arrival.
            if (_currentRotationFuel <= 0.0f && ExactRotationOnFueling > 0.0f) {
                rotationSpeed = 0.0f;
                if (EndTarget == null && _wasMoving)
                {
                    EndedMoving();
                }
            }
            float rotDist = RotationPerUnitOfSpeed * rotationSpeed * Time.deltaTime;
            if (_currentRotationFuel > 0.0f) {
                // The last step is clamped to what is left. With 3 degrees owed and a 5-degree
                // step, the platform turns exactly 3 more degrees and the owed amount reaches 0.
                if (_currentRotationFuel - rotDist < 0.0f) {
                    rotDist = _currentRotationFuel;
                    _currentRotationFuel = 0.0f;
                }
                else
                {
                    _currentRotationFuel -= rotDist;
                }
            }

            _transform.localRotation *= Quaternion.AngleAxis(rotDist, RotationAxis);
        }
	}
	
	/// <summary>
	/// Draws the travel line and the visual links in the editor. Before Start has run, StartTarget
	/// may be unset, so the line begins at this object's own transform.
	/// </summary>
	protected virtual void OnDrawGizmos () {
        if (_transform == null)
        {
            _transform = transform;
        }

		var startTarget = StartTarget == null ? _transform : StartTarget;
		if (EndTarget != null) {
			Gizmos.color = Color.blue;
			Gizmos.DrawLine(startTarget.position, EndTarget.position);
		}
		
		VisualLinkManager.DrawInputSignal(FuelSignal, this);
		VisualLinkManager.DrawInputTrigger(FuelTrigger, this);
		VisualLinkManager.DrawOutputTrigger(ReachedTargetTrigger, this);
	}
}
