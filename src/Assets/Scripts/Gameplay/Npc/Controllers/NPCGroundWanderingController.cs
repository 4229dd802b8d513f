/*
 * Moves a ground NPC through a loop of waiting, wandering to a random point around an origin, and
 * short random twitch moves, with each state's duration rounded to the music beat. DoUpdate counts
 * down the current state's time, and EvaluateState picks the next state and waypoint when that
 * time runs out or when a moving NPC comes within ClosingDistance of its waypoint. Waiting always
 * leads to Wandering, while Wandering or Twitching leads to Twitching with probability
 * ChanceToTwitch and otherwise to Waiting. The NPC's own target speed and motor do the actual
 * movement.
 */
using Melbetix.Unity.Debug;
using UnityEngine;


public class NPCGroundWanderingController : NPCControllerElement
{
	public enum MovementState
	{
		Wandering,
		Twitching,
		Waiting,
	}
	
	/// <summary>
	/// Compared against Random.value, so 0 means the NPC never twitches.
	/// </summary>
	public float ChanceToTwitch = 0.5f;
	public float WanderRadius = 6.0f;
	public RangeValue TwitchRadius = new RangeValue();
	
	public float WanderSpeed = 3.0f;
	public float TwitchSpeed = 2.0f;
    public float ClosingDistance = 0.5f;
	public float MaxClosingDuration = 4.0f;
	public RangeValue WaitDuration = new RangeValue();
	
	public Vector3 CurrentWaypoint { get; private set; }
	public MovementState State { get; private set; }
	
	/// <summary>
	/// Seconds left in the current state. Once it drops to zero or below, DoUpdate stops counting
	/// it down until EvaluateState sets a new value.
	/// </summary>
	private float _stateEndRemaining;
	
	private Vector3 _wanderOrigin;
	private bool _hasSetInitialTarget;
	
	private bool _hasSetOrigin;
	/// <summary>
	/// Must be called before Start runs, otherwise Start replaces the origin with the current
	/// position.
	/// </summary>
	public void SetWanderOrigin(Vector3 originPosition)
	{
		_hasSetOrigin = true;
		_wanderOrigin = originPosition;
	}

	[SerializeField]
	private bool _wanderBurrowed;

	// Use this for initialization
	void Start()
	{
		if (!_hasSetOrigin)
		{
			_wanderOrigin = transform.position;
		}
		State = MovementState.Waiting;
		
		_stateEndRemaining = MusicClockSubscriber.DurationToNearestBeat(WaitDuration.RandomInRange, BeatType.Full);

		if (_wanderBurrowed)
		{
			var npcBurrowChasingController =
				GetComponent<Melbetix.SuperLucky.Gameplay.Npc.NpcBurrowChasingController>();
			if (npcBurrowChasingController != null)
			{
				npcBurrowChasingController.BeginBurrow();
			}
		}
		
		Events.RegisterEventHandler<NPCTargetChangedEvent>(OnTargetChanged);
		
		// This check runs after the handler is registered, and OnTargetChanged tests enabled, so a
		// disabled controller ignores target changes.
		if (WanderSpeed <= 0f || WanderRadius <= 0f)
		{
			DebugMelbetix.LogError($"{name} has no wander speed or radius set, so disabling!", this);
			enabled = false;
			return;
		}
	}
	
	void EvaluateState()
	{
		switch (State)
		{
			// Decide to twitch, wander or wait here...
			case MovementState.Wandering:
			case MovementState.Twitching:
				// Either twitch or wait
				if (Random.value < ChanceToTwitch)
				{
					State = MovementState.Twitching;
					_stateEndRemaining = MusicClockSubscriber.DurationToNearestBeat(MaxClosingDuration, BeatType.Full);
					
					CalculateTwitchTarget();
				}
				else
				{
					State = MovementState.Waiting;
					_stateEndRemaining = MusicClockSubscriber.DurationToNearestBeat(WaitDuration.RandomInRange, BeatType.Full);
				}
				break;

			// Wander!
			case MovementState.Waiting:
				State = MovementState.Wandering;
				_stateEndRemaining = MusicClockSubscriber.DurationToNearestBeat(MaxClosingDuration, BeatType.Full);
				
				CalculateWanderTarget();
				break;
		}
	}
	
	void CalculateTwitchTarget()
	{
		Quaternion rotation = Quaternion.AngleAxis((Random.value * 360.0f), Vector3.up);
		Vector3 offset = (rotation * Vector3.forward) * TwitchRadius.RandomInRange;

		// The twitch starts from the current position with y zeroed, then is clamped to
		// WanderRadius around the origin. For example, with the origin at (0,0,0), a radius of 6,
		// the NPC at (5,0,0) and an offset of (3,0,0), the point (8,0,0) becomes (6,0,0).
		Vector3 clampedTwitchTarget = transform.position + offset;
		clampedTwitchTarget.y = 0.0f;

		clampedTwitchTarget = Vector3.ClampMagnitude(clampedTwitchTarget - _wanderOrigin, WanderRadius);
			
		NPC.Waypoint = CurrentWaypoint = _wanderOrigin + clampedTwitchTarget;
	}
	
	void CalculateWanderTarget()
	{
		Quaternion rotation = Quaternion.AngleAxis((Random.value * 360.0f), Vector3.up);
		// The distance is uniform in 0 to WanderRadius and is measured from the origin, not from
		// the NPC.
		Vector3 offset = (rotation * Vector3.forward) * (Random.value * WanderRadius);
		NPC.Waypoint = CurrentWaypoint = _wanderOrigin + offset;
	}
	
	void OnTargetChanged(NPCTargetChangedEvent e)
	{
		if (enabled)
		{
			if (NPC.Target == null)
			{
				// Only the waypoint changes here; the state and its timer are left as they are.
				CalculateTwitchTarget();
			}
		}
	}

	// Update is called once per frame
	public override void DoUpdate(float deltaTime)
	{
		// This is so can initially target our current position exactly,
		// otherwise we'll move straight away to the origin
		if (!_hasSetInitialTarget)
		{
			_hasSetInitialTarget = true;
			NPC.Waypoint = CurrentWaypoint = transform.position;
		}
		
		// Decide how long we should be in this state
		if (_stateEndRemaining > 0.0f)
		{
			_stateEndRemaining -= deltaTime;
			if (_stateEndRemaining <= 0.0f)
			{
				EvaluateState();
			}
		}
		
		Vector3 toWaypoint = (CurrentWaypoint - transform.position);
		toWaypoint.y = 0.0f;
		
		// Close to waypoint
		if (State != MovementState.Waiting && toWaypoint.sqrMagnitude < ClosingDistance * ClosingDistance)
		{
			// Arriving ends Wandering or Twitching before the timer does, and no motor step is
			// applied on this frame.
			EvaluateState();
		}
		else
		{
			// In Waiting the motor still runs at WanderSpeed toward the last waypoint.
			float actualSpeed;
			
			switch (State)
			{
				case MovementState.Twitching:
					actualSpeed = TwitchSpeed;
					break;
				default:
					actualSpeed = WanderSpeed;
					break;
			}
			
			NPC.SetTargetSpeed(actualSpeed);
            NPC.ApplyMotor(deltaTime);
		}
	}
	
	void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;

		// Outside play mode Start has not set the origin, so the transform position is used.
		Vector3 origin = Application.isPlaying ? _wanderOrigin : transform.position;
		HelperFunctions.DrawGizmoWireCircle(origin, WanderRadius);
	}
}
