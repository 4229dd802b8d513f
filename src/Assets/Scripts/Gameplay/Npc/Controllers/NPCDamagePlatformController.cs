/*
 * Cycles a hazard NPC between a resting state and a spiked state on a shared clock, and swaps its
 * damage responses when its attack begins and ends. Update checks _nextStateChange every frame:
 * Normal passes through GetAngry straight to Spike, Spike lasts TimeToCalm and then returns to
 * Normal, and Normal schedules the next pulse on the PulseInterval grid. SwitchToDamage toggles
 * between killing the player on hit and being squishable.
 */
using UnityEngine;


public class NPCDamagePlatformController : NPCPatrolElement
{
	[Tooltip("Time offset so that we can get angry at a different time as something with the same pulse interval")]
	public float TimeOffset;

	public enum ControllerState
	{
		Normal,
		Angry,
		Spike
	}

	public float TimeUntilDamage = 0.75f;

	public float TimeToCalm = 2.5f;

	[Tooltip("How often we should get angry")]
	public float PulseInterval = 2.0f;

	public ControllerState State;

	public SphereCollider DamageCollider;

	private NPCVisualElement visual;

	private ResponseKillsPlayerOnHitElement _killPlayerOnHit;

	private ResponseDiesBySquishingElement _diesBySquishing;

	private bool _diesOnTailSwipe;

	private bool _canBeStunned;

	private float _resetRadius;

	private float _nextStateChange;

	/// <summary>
	/// Rounds the current time up to the next multiple of PulseInterval and then adds TimeOffset.
	/// At Time.time 5.3 with interval 2 and offset 0, it returns 6. NPCs that share an interval and
	/// offset therefore spike together.
	/// </summary>
	private float CalculateNextRage()
	{
		return Mathf.Ceil(Time.time / PulseInterval) * PulseInterval + TimeOffset;
	}

	// Use this for initialization
	void Awake()
	{
		_killPlayerOnHit = GetComponent<ResponseKillsPlayerOnHitElement>();
		_diesBySquishing = GetComponent<ResponseDiesBySquishingElement>();
	}

	/// <summary>
	/// Registers this controller and the AirWaypointMotor as active. If no patrol points are
	/// assigned, one is created at the start position.
	/// </summary>
	void Start()
	{
		visual = GetComponent<NPCVisualElement>();

		AirWaypointMotor motor = GetComponent<AirWaypointMotor>();

		NPC.ActiveController = this;
		NPC.ActiveMotor = motor;

		// Position
		NPC.Waypoint = transform.position;

		// Patrol point
		if (PatrolPoints.Length == 0)
		{
			GameObject point = new GameObject("_enemyPatrolPoint");
			point.transform.position = transform.position;

			PatrolPoints = new Transform[1];
			PatrolPoints[0] = point.transform;
		}

		_canBeStunned = NPC.CanBeStunned;
	}

	void Update()
	{
		// _nextStateChange starts at zero, so the first frame already advances from the starting
		// State.
		if (Time.time > _nextStateChange)
		{
			switch (State)
			{
				case ControllerState.Normal:
					GetAngry();
					break;
				case ControllerState.Angry:
					DoSpikeState();
					break;
				case ControllerState.Spike:
					DoNormalState();
					break;
			}
		}
	}

	void GetAngry()
	{
		State = ControllerState.Angry;
		_nextStateChange = 0f;
		DoSpikeState();
	}

	void DoSpikeState()
	{
		State = ControllerState.Spike;

		if (visual != null)
		{
			visual.TriggerAttack();
		}
		_nextStateChange = Time.time + TimeToCalm;
	}

	void DoNormalState()
	{
		if (visual != null)
		{
			visual.ResetTrigger("React");
			visual.ResetTrigger("Attack");
		}
		State = ControllerState.Normal;
		_nextStateChange = CalculateNextRage();
	}

    void OnAttackBegin()
    {
        SwitchToDamage(true);
    }

    void OnAttackEnd()
    {
        SwitchToDamage(false);
    }

	/// <summary>
	/// Kill-on-hit and squishing are always set opposite to each other. Stunning is blocked while
	/// the attack deals damage and is afterward restored to the value cached in Start.
	/// </summary>
	public void SwitchToDamage(bool damage)
	{
		if (_killPlayerOnHit != null)
		{
			_killPlayerOnHit.enabled = damage;
		}

		if (_diesBySquishing != null)
		{
			_diesBySquishing.enabled = !damage;
		}

		if (damage)
		{
			NPC.CanBeStunned = false;
		}
		else
		{
			NPC.CanBeStunned = _canBeStunned;
		}
		
		if (DamageCollider != null)
		{
			DamageCollider.enabled = damage;
		}
	}
}
