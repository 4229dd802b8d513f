/*
 * Moves a log along a set path as a per-frame state machine. It launches on a ballistic arc from
 * the launch anchor to the land anchor, bounces straight up once, rolls through the roll nodes in
 * order, then falls until it reaches the fall anchor and destroys itself. Each phase moves the log
 * by hand in ApplyGravity and detects arrival with ApproachedOrPassedTarget, which shares the
 * distance fields set by CalculateInitialDistance, so every change of target must reset them. The
 * launch and land anchors must be assigned before Start runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class BouncingLogController : MonoBehaviour
{
	/// <summary>
	/// Squared distance below which the bottom point counts as arrived, about 0.32 units.
	/// </summary>
	public const float ClosingDistanceSquared	= 0.1f;
	/// <summary>
	/// Seconds any state except Rolling may last before Update destroys the log.
	/// </summary>
	public const float MaximumErrorDuration	= 20f;

	public enum LogState
	{
		Launching,
		Bouncing,
		Rolling,
		Falling
	}

	[Tooltip("Starts at LaunchAnchor")]
	public Transform LaunchAnchor;
	[Tooltip("Lands at LaunchAnchor")]
	public Transform LandAnchor;
	[Tooltip("Disappears at fall anchor.")]
	public Transform FallAnchor;

	[Tooltip("Points that the log should roll through")]
	public List<Transform> RollNodes = new List<Transform>();

	[Tooltip("Plays on first landing")]
	public string LandEffect;
	[Tooltip("Played after completing its first bounce")]
	public string BounceEffect;

	[Tooltip("Minimum speed to eject from launch anchor")]
	public float LaunchSpeed = 4f;
	[Tooltip("Maximum speed that we can go while rolling")]
	public float MaximumRollingSpeed = 6f;
	[Tooltip("Minimum ratio to use on a slope while rolling")]
	public float MinimumGravityRatioWhileRolling = 0.1f;
	[Tooltip("Ratio for falling velocity converted to bounce speed.")]
	public float BounceRatio = 0.25f;
	[Tooltip("Starting speed when beginning to roll.")]
	public float RollingStartSpeed = 1f;
	[Tooltip("Radius of log. Used to determine roll speed and offset from target position.")]
	public float Radius = 1f;

	/// <summary>
	/// Time of the last state change, read by the timeout in Update.
	/// </summary>
	private float 	_lastChange;
	private Vector3	_currentVelocity;
	/// <summary>
	/// Squared distance to the current target from the previous check.
	/// </summary>
	private float 	_lastDistanceSquared;
	/// <summary>
	/// Half the squared distance at the start of an approach; a negative value tells UpdateBouncing
	/// to measure it again.
	/// </summary>
	private float	_halfDistanceSquared;
	private LogState _state;
	private int 	_rollIndex;
	/// <summary>
	/// Roll speed in degrees per second, kept so the log keeps spinning while it falls.
	/// </summary>
	private float	_lastRollSpeed;

	#region Private Methods

	/// <summary>
	/// The log's contact point, one Radius below its pivot; the setter moves the pivot so this
	/// point lands on the value.
	/// </summary>
	private Vector3 BottomPosition
	{
		get { return transform.position + Vector3.down * Radius; }
		set { transform.position = value + Vector3.up * Radius; }
	}

	private float CalculateDistanceSquared(Vector3 target)
	{
		return (target - BottomPosition).sqrMagnitude;
	}

	/// <summary>
	/// For example, a target 4 units away gives 16 and a half mark of 8.
	/// </summary>
	private void CalculateInitialDistance(Vector3 target)
	{
		_lastDistanceSquared = CalculateDistanceSquared(target);
		_halfDistanceSquared = _lastDistanceSquared * 0.5f;
	}

	private void Start()
	{
		_lastChange = Time.time;

		BottomPosition = LaunchAnchor.position;

		_currentVelocity = Melbetix.Unity.Physics.Ballistics.CalculateLaunchVelocity(
			LaunchAnchor.position, 
			LandAnchor.position,
			-Physics.gravity.y,
			LaunchSpeed,
			1000f,
			false);

		// Arrival is tracked against the land anchor from the first frame.
		CalculateInitialDistance(LandAnchor.position);
	}

	/// <summary>
	/// Updates velocity first, then position; a maximumSpeed of zero or less means no clamp.
	/// </summary>
	private void ApplyGravity(Vector3 gravity, float maximumSpeed = -1f)
	{	
		_currentVelocity += gravity * Time.deltaTime;
		if (maximumSpeed > 0f)
		{
			_currentVelocity = Vector3.ClampMagnitude(_currentVelocity, maximumSpeed);
		}
		transform.position += _currentVelocity * Time.deltaTime;
	}

	private void ApplyGravity()
	{
		ApplyGravity(Physics.gravity);
	}

	/// <summary>
	/// True when inside the closing distance, or when the distance grows after the approach has
	/// passed its half mark. The Falling state skips the half mark, so any growth counts. Each call
	/// overwrites _lastDistanceSquared, so call it once per frame per target. Example: with start
	/// 16 and half 8, the sequence 16, 10, 7, 6, 6.5 returns true only at 6.5.
	/// </summary>
	private bool ApproachedOrPassedTarget(Vector3 target)
	{
		var distanceSquared = CalculateDistanceSquared(target);

		var lastDistanceSquared = _lastDistanceSquared;
		_lastDistanceSquared = distanceSquared;

		if (distanceSquared < ClosingDistanceSquared)
			return true;

		if (lastDistanceSquared > _halfDistanceSquared && _state != LogState.Falling) {
			return false;
		}

		if (distanceSquared > lastDistanceSquared) return true;

		return false;
	}

	private void UpdateLaunching()
	{
		ApplyGravity();

		var endPosition = LandAnchor.position;
		if (ApproachedOrPassedTarget(endPosition))
		{
			// On an overshoot, snap the bottom point back onto the land anchor.
			if (_lastDistanceSquared > ClosingDistanceSquared)
				BottomPosition = endPosition;

			EffectUtil.PlayEffectAt(this, LandEffect, BottomPosition, false, false);

			_state = LogState.Bouncing;
			_lastChange = Time.time;
			// Marks the distance as stale so it is measured again once the log starts coming down.
			_halfDistanceSquared = -1f;
			// The bounce goes straight up; landing at speed 10 with BounceRatio 0.25 gives 2.5
			// upward.
			_currentVelocity = (Vector3.up * _currentVelocity.magnitude) * BounceRatio;
		}
	}

	private void UpdateBouncing()
	{
		ApplyGravity();

		// Checks only while the log descends, so rising away from the anchor is not taken as a
		// pass.
		if (_currentVelocity.y < 0f)
		{
			var endPosition = LandAnchor.position;
			if (_halfDistanceSquared < 0f)
			{
				CalculateInitialDistance(endPosition);
			}
			if (ApproachedOrPassedTarget(endPosition))
			{
				EffectUtil.PlayEffectAt(this, BounceEffect, BottomPosition, false, false);

				_currentVelocity = Vector3.zero;
				_state = LogState.Rolling;
				_lastChange = Time.time;

				// With no usable first node the velocity stays zero, and the next UpdateRolling
				// starts falling.
				if (RollNodes.Count > 0 && RollNodes[0] != null)
				{
					var nextTarget = RollNodes[0].transform.position;
					_currentVelocity = (nextTarget - BottomPosition).normalized * RollingStartSpeed;
					CalculateInitialDistance(nextTarget);
				}
			}
		}
	}

	private void BeginFalling()
	{
		_state = LogState.Falling;
		_lastChange = Time.time;

		CalculateInitialDistance(FallAnchor.position);
	}

	private void UpdateRolling()
	{
		if (_rollIndex < 0 || _rollIndex >= RollNodes.Count)
		{
			BeginFalling();
			return;
		}

		var roll = RollNodes[_rollIndex];
		if (roll == null)
		{
			BeginFalling();
			return;
		}

		var position = roll.position;
		var delta = position - BottomPosition;
		delta.Normalize();

		// Acceleration along the direction to the node is the larger of delta.y and the minimum
		// ratio, times the size of gravity. With gravity at 9.81, a delta.y of 0.5 gives 4.905,
		// and any delta.y below 0.1 gives 0.981.
		var gravityToApply = Mathf.Max(delta.y, MinimumGravityRatioWhileRolling) * Mathf.Abs(Physics.gravity.y);
		
		ApplyGravity(delta * gravityToApply, MaximumRollingSpeed);

		var currentSpeed = _currentVelocity.magnitude;
		// Degrees per second are speed divided by circumference, times 360; a speed of 6 with
		// Radius 1 gives about 343.8.
		var decimalCircumference = Radius * Mathf.PI * 2f;
		var degreesPerSecond = (currentSpeed / decimalCircumference) * 360f;

		_lastRollSpeed = degreesPerSecond;
		// Post-multiplying turns the log about its own local x axis.
		transform.rotation *= Quaternion.AngleAxis(_lastRollSpeed * Time.deltaTime, Vector3.right);

		if (ApproachedOrPassedTarget(position))
		{
			_rollIndex++;

			if (_rollIndex < RollNodes.Count)
			{
				var nextRoll = RollNodes[_rollIndex];
				if (nextRoll != null)
				{
					var nextDelta = nextRoll.position - BottomPosition;
					nextDelta.Normalize();
					// Turns toward the next node and keeps the current speed.
					_currentVelocity = nextDelta * _currentVelocity.magnitude;
					CalculateInitialDistance(nextRoll.position);
				}
				else
					BeginFalling();
			}
			else
				BeginFalling();
		}
	}

	private void UpdateFalling()
	{
		ApplyGravity();
		transform.rotation *= Quaternion.AngleAxis(_lastRollSpeed * Time.deltaTime, Vector3.right);

		if (ApproachedOrPassedTarget(FallAnchor.position))
		{
			Destroy(gameObject);
		}
	}

	private void Update()
	{
		// Destroy takes effect at the end of the frame, so the switch below still runs this frame.
		if (_state != LogState.Rolling &&  Time.time > _lastChange + MaximumErrorDuration)
		{
			Destroy(gameObject);
		}

		switch(_state)
		{
			case LogState.Launching:
				UpdateLaunching();
				break;
			case LogState.Bouncing:
				UpdateBouncing();
				break;
			case LogState.Rolling:
				UpdateRolling();
				break;
			case LogState.Falling:
				UpdateFalling();
				break;
		}
	}

	#endregion

	
}
