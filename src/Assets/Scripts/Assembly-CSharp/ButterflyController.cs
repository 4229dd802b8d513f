/*
 * Moves a rigidbody butterfly between random points around where it spawned, with pauses snapped
 * to the music beat, and replaces it with a collectable star the first time the player triggers
 * it. Update steers the velocity toward TargetPosition at a capped acceleration and turns the body
 * toward its motion. Once the butterfly is inside the closing distance, it either picks a new
 * perch point or starts a wait. Start must run first, because it caches the Rigidbody and the
 * spawn point that perch points are drawn around.
 */
using Melbetix.Events;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public class ButterflyController : MonoBehaviour, IGrantShimmers
{
	[SerializeField]
	private Animator _animator;

	/// <summary>
	/// Guards OnPlayerTrigger so only one star is created, even if more trigger events arrive
	/// before Destroy takes effect.
	/// </summary>
	private bool _triggered;

	public BeatType Beat = BeatType.Half;

	[SerializeField]
	private float _perchRadius = 2f;

	[SerializeField]
	private float _targetSpeed = 1f;

	[SerializeField]
	private float _acceleration = 1f;

	[SerializeField]
	private float _closingDistance = 0.25f;

	[SerializeField]
	private float _minWaitTime = 0.25f;

	[SerializeField]
	private float _maxWaitTime = 1f;

	[SerializeField]
	private float _chanceToWait = 0.5f;

	[SerializeField]
	private float _rotationLerpSpeed = 3f;

	private Vector3 _currentDirection = Vector3.forward;

	private Rigidbody _body;

	public Vector3 Velocity { get; private set; }

	public Vector3 TargetPosition { get; private set; }

	public Vector3 SpawnPosition { get; private set; }

	public float WaitTimeRemaining { get; private set; }

	public int ShimmerSpawnCount => 1;

	public int SpecialSpawnCount => 0;

	private void OnPlayerTrigger(PlayerTriggerEvent e)
	{
		if (!_triggered)
		{
			_triggered = true;
			GameObject star = PrefabManager.Instance.CreateObject(PrefabManager.PrefabType.CollectableStar, base.transform.position);
			if (star != null)
			{
				e.Controller.TriggerOther(star.transform, null, default(Vector3), isFromSweet: true, default(Vector3));
			}
			Object.Destroy(base.gameObject);
		}
	}

	private void Start()
	{
		_body = GetComponent<Rigidbody>();
		this.RegisterEventHandler((PlayerTriggerEvent e) => OnPlayerTrigger(e), true);
		SpawnPosition = base.transform.position;
		// The first target is one unit above the spawn point, so the butterfly starts by rising.
		TargetPosition = base.transform.position + Vector3.up;
		if (_animator != null)
		{
			_animator.SetBool("Moving", value: true);
		}
	}

	private void Update()
	{
		Velocity = _body.velocity;
		Vector3 toTarget = TargetPosition - base.transform.position;
		// The direction is capped at length 1, so full _targetSpeed applies only beyond one unit;
		// at 0.5 units with speed 1 the target speed is 0.5, which slows the approach.
		Vector3 target = Vector3.ClampMagnitude(toTarget, 1f) * _targetSpeed;
		if (toTarget.sqrMagnitude < _closingDistance * _closingDistance)
		{
			if (WaitTimeRemaining <= 0f)
			{
				// Random.value lies in [0,1]; with _chanceToWait 0.5, about half of the arrivals
				// pick a new point and half wait.
				if (Random.value > _chanceToWait)
				{
					TargetPosition = SpawnPosition + Random.onUnitSphere * _perchRadius;
				}
				else
				{
					WaitTimeRemaining = Random.Range(_minWaitTime, _maxWaitTime);
					WaitTimeRemaining = MusicClockSubscriber.DurationToNearestBeat(WaitTimeRemaining, Beat);
				}
			}
			// The countdown runs only while near the target, and a new point is chosen only once
			// it has reached zero.
			WaitTimeRemaining -= Time.deltaTime;
		}
		Velocity = Vector3.MoveTowards(Velocity, target, _acceleration * Time.deltaTime);
		_body.velocity = Velocity;
		// LookRotation needs a non-zero vector, so rotation is left alone while the butterfly is
		// still.
		if (Velocity != Vector3.zero)
		{
			_currentDirection = Velocity;
			_body.MoveRotation(Quaternion.Lerp(base.transform.rotation, Quaternion.LookRotation(_currentDirection), _rotationLerpSpeed * Time.deltaTime));
		}
	}
}
