/*
 * Decides when an NPC takes the player as its Target and when it drops it. CheckAggro runs
 * repeatedly through DelayedWork: it picks a candidate inside AggroRadius and drops a target
 * beyond LeashRadius. For a pending candidate, Update turns the NPC until the candidate is in the
 * sight cone, then sets the Target on a full music beat. For a current target, Update drops it
 * when it becomes invalid or falls outside the lost-sight angle, and the NPC then waits. The
 * motor's rotation lock is held while the NPC turns to acquire.
 */
using UnityEngine;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Debug;
using Melbetix.SuperLucky.Sequences;

public class NPCTargetPlayerElement : NPCModifier
{
	public float WaitAfterLosingTargetDuration = 1.35f;
	public float AggroRadius = 10.0f;
	public float LeashRadius = 20.0f;

	public bool SeesBeforeTargeting = true;
	public bool RotatesBeforeTargeting = true;

	public bool LimitedSightRange = true;
	public const float CheckInterval = 0.5f;
	/// <summary>
	/// The two sight overrides apply only when greater than 0. The rotation overrides below apply
	/// at 0 or more, so 0 is a valid value for them.
	/// </summary>
	public float SightTargetRangeOverride = -1f;
	public float SightLostRangeOverride = -1f;
	public float RotationSpeedOverride = -1f;
	public float RotationAccelerationOverride = -1f;
	public const float LookRotationSpeed = 180f;
	public const float LookRotationAcceleration = 180f;
	public const float SightAngle = 30.0f;
	public const float SightLostRange = 100.0f;
	public bool ChecksForTargetWhileStunned = false;
	public bool MustHaveTouchedGroundToTarget = false;

    public bool CanSeePlayerInBurrow = false;

	public bool HasTouchedGround { get; private set; }

	public GameObject ForcedTarget;

	private GameObject _possibleTarget;
	private float _lookRotationSpeed = 0f;
    private float _spawnTime = 0f;

    void Start()
    {
        _spawnTime = Time.time;
        DelayedWork.AddRepeated(new DelayedWorkAction(this, CheckAggro), 10);
        // This keeps the leash at least 1 unit beyond the aggro radius. For example, aggro 10 with
        // leash 5 becomes leash 11, with a warning.
        if (LeashRadius < AggroRadius+1)
		{
			LeashRadius = AggroRadius + 1;
			Debug.LogWarning("Leash radius is less than aggro radius on "+name+"!", this);
		}
	}

    static bool IsTargetBurrowing(GameObject target)
    {
        if (target == null) return false;
        PlayerController player = target.GetComponent<PlayerController>();
        if (player == null) return false;
        return player.ControllerState == PlayerControllerState.Burrowing;
    }

    bool IsTargetValid(GameObject go)
    {
        if (go == null) return false;

        if (CutsceneSequence.HasActiveCutscene) return false;

        if (!CanSeePlayerInBurrow && IsTargetBurrowing(go)) return false;

		PlayerController player = go.GetComponent<PlayerController>();
		// A non-player object, such as the camera anchor, is valid whenever it is non-null and no
		// cutscene is active.
		if (player == null) return true;
		if (player.MoveState == PlayerMoveState.Gone) return false;
		return true;
	}
	GameObject FindValidTarget()
	{
		if (PlayerController.Instance != null)
		{
			GameObject player = PlayerController.Instance.gameObject;
			if (IsTargetValid(player))
			{
				return player;
			}
		}
		else
		{
			// The camera anchor is used only when no player instance exists. An existing but
			// invalid player yields null.
			if (CameraMotor.Instance != null && CameraMotor.Instance.CenterAnchor != null)
			{
				return CameraMotor.Instance.CenterAnchor.gameObject;
			}
		}

		return null;
	}

	void OnCollisionEnter()
	{
		HasTouchedGround = true;
	}

	void CheckAggro()
	{
		if (MustHaveTouchedGroundToTarget && !HasTouchedGround) return;
        // No targeting happens during the first 0.5 seconds after spawn.
        if (Time.time < _spawnTime + CheckInterval) return;
        if (enabled && NPC != null && !NPC.IsWaiting)
        {
            GameObject validTarget = FindValidTarget();
            if(validTarget == null)
            {
                return;
            }
            if (!ChecksForTargetWhileStunned && NPC.State == NPCState.Stunned)
            {
                _possibleTarget = null;
                return;
            }
            if (ForcedTarget != null)
            {
                NPC.Target = ForcedTarget;
            }
            else
            {
                // With a current target, distance is measured to that target for the leash check.
                // Otherwise it is measured to the found player for the aggro check.
                Vector3 targetPos = NPC.Target != null ? NPC.Target.transform.position : validTarget.transform.position;
                Vector3 diff = targetPos - transform.position;

                if (NPC.Target != null)
                {
                    _possibleTarget = null;
                    if (diff.sqrMagnitude > (LeashRadius * LeashRadius))
                    {
                        NPC.Target = _possibleTarget = null;
                    }
                }
                else if (_possibleTarget == null && diff.sqrMagnitude < (AggroRadius * AggroRadius))
                {
                    // A new candidate is taken only when none is pending, and the turn speed
                    // restarts from its base value.
                    _possibleTarget = validTarget;
                    _lookRotationSpeed = RotationSpeedOverride >= 0f ? RotationSpeedOverride : LookRotationSpeed;

                    // The NPC targets at once when sight is not required, or when it is stunned,
                    // which is only reachable here if ChecksForTargetWhileStunned is set.
                    if (!SeesBeforeTargeting || NPC.State == NPCState.Stunned)
                    {
                        NPC.Target = _possibleTarget;
                    }
                }
            }
        } else
        {
            // When the component is disabled, the NPC is missing or the NPC is waiting, any
            // pending candidate is dropped.
            _possibleTarget = null;
        }
	}

    void SetNextBeat()
    {
        if (_nextBeat <= 0f)
        {
            // The beat is fixed once per sighting. If the nearest beat is already past, the target
            // is taken in the same frame.
            _nextBeat = MusicClockSubscriber.TimeToNearestBeat(Time.time, BeatType.Full);
        }
    }

    void ClearNextBeat()
    {
        _nextBeat = 0;
    }

    bool WaitingForBeat()
    {
        if (Time.time < _nextBeat)
        {
            return true;
        }
        // Clearing the beat after it passes makes the next sighting compute a fresh beat.
        _nextBeat = 0f;

        return false;
    }

    float _nextBeat = 0f;

    void Update () 
	{
		
		if (NPC == null)
		{
			DebugMelbetix.LogError("NPCTargetPlayerElement:  Missing NPCElement on "+gameObject.name);
			Destroy(this);
			return;
		}

		if (NPC.ShouldSimulate && NPC.ActiveMotor != null)
		{
			if (_possibleTarget != null && NPC.Target == null)
			{
				if (NPC.ActiveMotor.RotationEnabled)
				{
					// This lock is released in the other branch on any frame without a pending
					// candidate.
					NPC.ActiveMotor.AddRotationLock(this);
				}
				Vector3 diff = _possibleTarget.transform.position - transform.position;
				// The height difference is flattened so that only the horizontal angle counts.
				diff.y = 0.0f;

				float findAngle = SightTargetRangeOverride > 0 ? SightTargetRangeOverride : SightAngle;

				// An angle below 30 degrees means within 30 degrees on either side, a 60-degree
				// cone.
				if (Vector3.Angle(diff, NPC.transform.forward) < findAngle)
				{
                    SetNextBeat();
                    if (!WaitingForBeat())
                    {
                        NPC.Target = _possibleTarget;
                        _possibleTarget = null;
                    }
                }
                else
                {
                    ClearNextBeat();
                    if (RotatesBeforeTargeting)
					{
						// The turn speed grows while the candidate is out of view. With the
						// defaults, 180 + 180 * t degrees per second gives 360 after one second.
						_lookRotationSpeed += (RotationAccelerationOverride >= 0f ? RotationAccelerationOverride : LookRotationAcceleration)  * Time.deltaTime;
						Quaternion rot = Quaternion.LookRotation(diff);
						NPC.ActiveMotor.Rotation = Quaternion.RotateTowards(NPC.ActiveMotor.Rotation, rot, (_lookRotationSpeed) * Time.deltaTime);
					}
				}
			}
			else
			{
				NPC.ActiveMotor.RemoveRotationLock(this);
				if (NPC.Target != null)
				{
					if (!IsTargetValid(NPC.Target))
					{
						NPC.Target = null;
						NPC.WaitFor(WaitAfterLosingTargetDuration,true);
					}
					else if (LimitedSightRange && _possibleTarget == null)
					{
						Vector3 diff = NPC.Target.transform.position - transform.position;
						diff.y = 0.0f;

						float findAngle = SightLostRangeOverride > 0 ? SightLostRangeOverride : SightLostRange;

						// With the default 100, the target is lost once it is more than 100
						// degrees off the NPC's forward, roughly behind it.
						if (Vector3.Angle(diff, NPC.transform.forward) > findAngle)
						{
							NPC.Target = null;
							NPC.WaitFor(WaitAfterLosingTargetDuration,true);
						}
					}
				}
			}
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		// The red circle shows the aggro radius and the yellow circle shows the leash radius.
		HelperFunctions.DrawGizmoWireCircle (transform.position, AggroRadius);
		Gizmos.color = Color.yellow;
		HelperFunctions.DrawGizmoWireCircle (transform.position, LeashRadius);
    }
}
