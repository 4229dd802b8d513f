/*
 * Drives a flying rigidbody through three states: hover near a waypoint with random jitter, fly to
 * a new waypoint, or stay stunned after touching the player. FixedUpdate dispatches on
 * CurrentMoveState. Outside the stunned state it turns the body toward the rotation chosen by the
 * state's LookType, or toward the camera when a periodic random roll says so. Movement computes a
 * per-axis-capped velocity change and applies it as an impulse. CurrentWaypoint has a public
 * setter and is not assigned in this class; HoverUpdate sends
 * FlyingBugControllerRequestWaypointEvent before switching to MovingToTarget.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

/// <summary>
/// Carries the bug whose hover time has run out.
/// </summary>
public class FlyingBugControllerRequestWaypointEvent
{
	public FlyingBugController Controller { get; private set; }

	public FlyingBugControllerRequestWaypointEvent(FlyingBugController controller)
	{
		Controller = controller;
	}
}
public class FlyingBugController : Element
{
	public enum MoveState
	{
		Hovering,
		MovingToTarget,
		Stunned
	}

	public enum LookType
	{
		Direct,
		Horizontal,
		TopFacingVelocity,
		Camera,
		LastFaceTarget,
		LastFaceTargetHorizontal
	}

	public float HorizontalAcceleration = 10f;

	public float VerticalAccelerationRatio = 1.5f;

	public float RotationSpeed = 90f;

	public float TopSpeed = 8f;

	public float ClosingDistance = 0.5f;

	public float StunDuration = 3f;

	public LookType HoveringLookType = LookType.Camera;

	public LookType MovingToTargetLookType;

	public RangeValue WaitBetweenTargets = new RangeValue();

	public RangeValue TargetSpeed = new RangeValue();

	public RangeValue RandomOffset = new RangeValue();

	public RangeValue RandomOffsetDuration = new RangeValue();

	public float LookAtCameraDistance = 10f;

	public float MinDurationBetweenCameraLookAttempts = 2f;

	public float LookAtCameraChance = 0.2f;

	private MoveState _currentMoveState;

	private Vector3 _lastFaceTarget;

	private float _currentRandomOffset;

	private float _nextRandomOffsetChange;

	private float _lastLookAtCameraRoll;

	private bool _lookingAtCamera;

	/// <summary>
	/// Gravity magnitude times the ratio: with gravity 9.81 and ratio 1.5 this gives 14.7 as the
	/// vertical step limit.
	/// </summary>
	public float AbsoluteVerticalAcceleration => Mathf.Abs(Physics.gravity.y) * VerticalAccelerationRatio;

	/// <summary>
	/// Same scale minus gravity's own share: 9.81 × 0.5 = 4.9.
	/// </summary>
	public float VerticalAcceleration => Mathf.Abs(Physics.gravity.y) * (VerticalAccelerationRatio - 1f);

	public float LastStateChange { get; private set; }

	public MoveState CurrentMoveState
	{
		get
		{
			return _currentMoveState;
		}
		set
		{
			// Only a real change restarts timers, so touching the player again while stunned does
			// not extend the stun.
			if (_currentMoveState != value)
			{
				_currentMoveState = value;
				OnMoveStateChange();
			}
		}
	}

	public float CurrentTargetSpeed { get; private set; }

	public Vector3 CurrentWaypoint { get; set; }

	public Vector3 CurrentRandomOffset { get; private set; }

	public float CurrentHoverDuration { get; private set; }

	public Quaternion LastTargetRotation { get; private set; }

	private void OnMoveStateChange()
	{
		LastStateChange = Time.time;
		CurrentTargetSpeed = TargetSpeed.RandomInRange;
		if (CurrentMoveState == MoveState.Hovering)
		{
			CurrentHoverDuration = WaitBetweenTargets.RandomInRange;
		}
		// Stores the forward direction at the moment of the state change for the LastFaceTarget
		// look types.
		_lastFaceTarget = GetComponent<Rigidbody>().rotation * Vector3.forward;
	}

	/// <summary>
	/// Braking distance v²/(2a): speed 8 with acceleration 10 gives 3.2.
	/// </summary>
	private float CalculateStopDistance(float speed, float acceleration)
	{
		return Mathf.Abs(speed * speed / (2f * acceleration));
	}

	private float StopDistanceRatio(float currentDistance, float stopDistance)
	{
		// A zero stop distance returns 0 to avoid dividing by zero.
		if (stopDistance == 0f)
		{
			return 0f;
		}
		return Mathf.Clamp(currentDistance / stopDistance, -1f, 1f);
	}

	private float CalculateRelevantSpeed(float currentSpeed, float offset)
	{
		float targetSign = Mathf.Sign(CurrentTargetSpeed);
		if (targetSign != Mathf.Sign(offset))
		{
			return CurrentTargetSpeed;
		}
		// The sign comes from CurrentTargetSpeed and the magnitude from the larger of the two
		// speeds: current -5 and target 3 with a positive offset give 5.
		return Mathf.Max(Mathf.Abs(currentSpeed), Mathf.Max(CurrentTargetSpeed)) * targetSign;
	}

	private void AccelerateToTarget(Vector3 position)
	{
		Vector3 velocity = GetComponent<Rigidbody>().velocity;
		float horizontalAcceleration = HorizontalAcceleration;
		float absoluteVerticalAcceleration = AbsoluteVerticalAcceleration;
		Vector3 toTarget = position - base.transform.position;
		// Capping the direction at length 1 makes the bug slow within one unit of the target, in
		// proportion to distance.
		Vector3 target = Vector3.ClampMagnitude(toTarget, 1f) * CurrentTargetSpeed;
		// Horizontal axes and y get separate step limits, scaled by frame time.
		Vector3 newVelocity = HelperFunctions.MoveTowards(velocity, target, new Vector3(horizontalAcceleration, absoluteVerticalAcceleration, horizontalAcceleration) * Time.deltaTime);
		// An impulse of mass times velocity change yields that velocity change, before other
		// forces act in the step.
		GetComponent<Rigidbody>().AddForce((newVelocity - velocity) * GetComponent<Rigidbody>().mass, ForceMode.Impulse);
	}

	private void HoverUpdate()
	{
		AccelerateToTarget(CurrentWaypoint + CurrentRandomOffset);
		// Hover ends after the duration rolled on entering Hovering.
		if (Time.time > LastStateChange + CurrentHoverDuration)
		{
			Events.SendEvent(new FlyingBugControllerRequestWaypointEvent(this));
			CurrentMoveState = MoveState.MovingToTarget;
		}
		else if (Time.time > _nextRandomOffsetChange)
		{
			_nextRandomOffsetChange = Time.time + RandomOffsetDuration.RandomInRange;
			// The jitter has a random direction, with its length drawn from RandomOffset.
			CurrentRandomOffset = Random.onUnitSphere * RandomOffset.RandomInRange;
		}
	}

	private void MoveToTargetUpdate()
	{
		AccelerateToTarget(CurrentWaypoint);
		if ((CurrentWaypoint - base.transform.position).sqrMagnitude < ClosingDistance * ClosingDistance)
		{
			// Entering Hovering rolls a new hover duration and target speed.
			CurrentMoveState = MoveState.Hovering;
		}
	}

	private void StunUpdate()
	{
		if (Time.time > LastStateChange + StunDuration)
		{
			// After the stun the bug heads for the same waypoint. While stunned no thrust is
			// applied, so the body is left to physics.
			CurrentMoveState = MoveState.MovingToTarget;
		}
	}

	private Quaternion CalculateDirectLookAt()
	{
		Vector3 toWaypoint = CurrentWaypoint - base.transform.position;
		// LookRotation needs a non-zero vector; the current rotation is kept when the bug is on
		// the waypoint.
		if (toWaypoint.sqrMagnitude > 0f)
		{
			return Quaternion.LookRotation(toWaypoint);
		}
		return GetComponent<Rigidbody>().rotation;
	}

	private Quaternion CalculateHorizontalLookAt()
	{
		Vector3 toWaypoint = CurrentWaypoint - base.transform.position;
		toWaypoint.y = 0f;
		if (toWaypoint.sqrMagnitude > 0f)
		{
			return Quaternion.LookRotation(toWaypoint);
		}
		return GetComponent<Rigidbody>().rotation;
	}

	private Quaternion CalculateTopFacingVelocityLookAt()
	{
		Vector3 velocity = GetComponent<Rigidbody>().velocity;
		if (velocity.sqrMagnitude > 0f)
		{
			// Pitches about local right in proportion to speed over target speed: at 4 of 8 the
			// tilt is 45°, and it tops out at 90°.
			return Quaternion.LookRotation(velocity) * Quaternion.AngleAxis(90f * Mathf.Clamp01(velocity.magnitude / CurrentTargetSpeed), Vector3.right);
		}
		return GetComponent<Rigidbody>().rotation;
	}

	private Quaternion CalculateCameraLookAt()
	{
		if (Camera.main != null)
		{
			return Quaternion.LookRotation(Camera.main.transform.position - base.transform.position);
		}
		return GetComponent<Rigidbody>().rotation;
	}

	private Quaternion CalculateLastFaceDirectionLookAt()
	{
		if (_lastFaceTarget.sqrMagnitude > 0f)
		{
			return Quaternion.LookRotation(_lastFaceTarget);
		}
		return GetComponent<Rigidbody>().rotation;
	}

	private Quaternion CalculateLastFaceDirectionHorizontalLookAt()
	{
		Vector3 lastFaceTarget = _lastFaceTarget;
		lastFaceTarget.y = 0f;
		if (lastFaceTarget.sqrMagnitude > 0f)
		{
			return Quaternion.LookRotation(lastFaceTarget);
		}
		return GetComponent<Rigidbody>().rotation;
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (collision.collider.CompareTag("PlayerEye") || collision.collider.CompareTag("Player"))
		{
			CurrentMoveState = MoveState.Stunned;
		}
	}

	/// <summary>
	/// Every PlayerCollisionEvent received stuns this bug; the handler does not check which object
	/// the event concerns.
	/// </summary>
	private void OnPlayerHit(PlayerCollisionEvent e)
	{
		CurrentMoveState = MoveState.Stunned;
	}

	private Quaternion CalculateTargetRotation(LookType lookType)
	{
		switch (lookType)
		{
		case LookType.Camera:
			return CalculateCameraLookAt();
		case LookType.Direct:
			return CalculateDirectLookAt();
		case LookType.Horizontal:
			return CalculateHorizontalLookAt();
		case LookType.TopFacingVelocity:
			return CalculateTopFacingVelocityLookAt();
		case LookType.LastFaceTarget:
			return CalculateLastFaceDirectionLookAt();
		case LookType.LastFaceTargetHorizontal:
			return CalculateLastFaceDirectionHorizontalLookAt();
		default:
			return Quaternion.identity;
		}
	}

	private void LookAtCameraCheck()
	{
		// While looking, the look lasts until the camera leaves range. Otherwise a roll happens at
		// most once per MinDurationBetweenCameraLookAttempts; a chance of 0.2 succeeds about one
		// roll in five.
		bool cameraInRange = Camera.main != null && (Camera.main.transform.position - base.transform.position).sqrMagnitude < LookAtCameraDistance * LookAtCameraDistance;
		if (_lookingAtCamera)
		{
			if (!cameraInRange)
			{
				_lookingAtCamera = false;
			}
		}
		else if (cameraInRange && Time.time > _lastLookAtCameraRoll + MinDurationBetweenCameraLookAttempts)
		{
			_lastLookAtCameraRoll = Time.time;
			_lookingAtCamera = Random.value < LookAtCameraChance;
		}
	}

	private void Start()
	{
		DelayedWork.AddRepeated(new DelayedWorkAction(this, delegate
		{
			LookAtCameraCheck();
		}, null), 100);
		Events.RegisterEventHandler((PlayerCollisionEvent e) => OnPlayerHit(e));
	}

	private void UpdateRotation(LookType lookType)
	{
		// The camera override beats the state's LookType. LastTargetRotation is stored before the
		// turn limit, so body parts read the intended rotation.
		Quaternion targetRotation = ((!_lookingAtCamera) ? CalculateTargetRotation(lookType) : (((Camera.main == null) ? GetComponent<Rigidbody>().rotation : Quaternion.LookRotation(Camera.main.transform.position - base.transform.position))));
		LastTargetRotation = targetRotation;
		// RotationSpeed is in degrees per second.
		Quaternion newRotation = Quaternion.RotateTowards(GetComponent<Rigidbody>().rotation, targetRotation, RotationSpeed * Time.deltaTime);
		GetComponent<Rigidbody>().MoveRotation(newRotation);
	}

	private void FixedUpdate()
	{
		switch (CurrentMoveState)
		{
		case MoveState.Hovering:
			HoverUpdate();
			UpdateRotation(HoveringLookType);
			break;
		case MoveState.MovingToTarget:
			MoveToTargetUpdate();
			UpdateRotation(MovingToTargetLookType);
			break;
		case MoveState.Stunned:
			// A stunned bug gets no rotation update, so it keeps whatever spin physics gives it.
			StunUpdate();
			break;
		}
	}
}
