/*
 * Steers rigidbodies as a loose flock. Each controller adds itself in Start to a list fetched from
 * StaticData and removes itself in OnDestroy. A repeated job rebuilds a weighted list of
 * neighbours within MaximumInfluenceRange. A second job blends velocity toward spacing points
 * beside those neighbours, blends the heading toward theirs, and pulls back toward the start
 * point. It then pushes velocity toward a random heading that changes every few seconds and caps
 * speed. Update only turns the body to face its velocity.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlockingController : MonoBehaviour
{
	/// <summary>
	/// Holds the controller list that every instance registers in.
	/// </summary>
	private class AllFlockers
	{
		public List<FlockingController> Controllers = new List<FlockingController>();
	}

	public float AttractionStrength = 1f;

	public float TargetDistance = 1f;

	public float PositionInfluence = 0.5f;

	public float VelocityInfluence = 0.5f;

	public float MaximumInfluenceRange = 20f;

	public float InitialPositionInfluence = 0.1f;

	public RangeValue RandomDirectionChangeDelay = new RangeValue(3f, 4f);

	public float TargetSpeed = 3f;

	public float MaximumSpeed = 3f;

	public float Thrust = 1f;

	public float RotationLerp = 1f;

	public Vector3 Velocity;

	public Vector3 TargetDirection;

	public bool TargetDirectionIsTransformForward;

	public bool BeInfluenced = true;

	private AllFlockers _flockers;

	private float _nextDirectionChange;

	private float _lastUpdate;

	/// <summary>
	/// Neighbour and weight pairs, filled only by CalculateNear and read by DoUpdate.
	/// </summary>
	private List<KeyValuePair<FlockingController, float>> _near = new List<KeyValuePair<FlockingController, float>>();

	private Vector3 _initialPosition;

	private void SetNextDirection()
	{
		_nextDirectionChange = Time.time + RandomDirectionChangeDelay.RandomInRange;
		TargetDirection = Random.onUnitSphere;
	}

	private void Start()
	{
		_flockers = StaticData.Get<AllFlockers>();
		_flockers.Controllers.Add(this);
		_initialPosition = base.transform.position;
		SetNextDirection();
		GetComponent<Rigidbody>().velocity = (Velocity = TargetDirection * TargetSpeed);
		_lastUpdate = Time.time;
		DelayedWork.AddRepeated(new DelayedWorkAction(this, delegate
		{
			CalculateNear();
		}, null), 100);
		DelayedWork.AddRepeated(new DelayedWorkAction(this, delegate
		{
			DoDelayedUpdate();
		}, null), 10);
	}

	private void CalculateNear()
	{
		_near.Clear();
		for (int i = 0; i < _flockers.Controllers.Count; i++)
		{
			FlockingController flockingController = _flockers.Controllers[i];
			// Destroyed Unity objects compare equal to null, so entries left by destroyed
			// controllers are skipped.
			if (flockingController == null || flockingController == this)
			{
				continue;
			}
			float sqrMagnitude = (flockingController.transform.position - base.transform.position).sqrMagnitude;
			if (!(sqrMagnitude > MaximumInfluenceRange * MaximumInfluenceRange))
			{
				// Weight falls off as 1/distance, floored at distance 1: a neighbour 4 away weighs
				// 0.25, and one 0.5 away weighs 1 rather than 2.
				float weight = 1f / Mathf.Max(Mathf.Sqrt(sqrMagnitude), 1f);
				_near.Add(new KeyValuePair<FlockingController, float>(flockingController, weight));
			}
		}
	}

	private void Update()
	{
		if (!BeInfluenced)
		{
			return;
		}
		if (TargetDirectionIsTransformForward)
		{
			TargetDirection = base.transform.forward;
		}
		GetComponent<Rigidbody>().MoveRotation(Quaternion.Lerp(GetComponent<Rigidbody>().rotation, Quaternion.LookRotation(Velocity), RotationLerp * Time.deltaTime));
	}

	private void DoDelayedUpdate()
	{
		// Steering runs at irregular times, so the real time since the last pass scales the
		// influence terms.
		float elapsed = Time.time - _lastUpdate;
		if (elapsed > 0f)
		{
			_lastUpdate = Time.time;
			DoUpdate(elapsed);
		}
	}

	private void DoUpdate(float deltaTime)
	{
		if (!BeInfluenced)
		{
			return;
		}
		Velocity = GetComponent<Rigidbody>().velocity;
		if (_near.Count > 0)
		{
			float totalWeight = 0f;
			for (int i = 0; i < _near.Count; i++)
			{
				totalWeight += _near[i].Value;
			}
			for (int j = 0; j < _near.Count; j++)
			{
				KeyValuePair<FlockingController, float> keyValuePair = _near[j];
				FlockingController other = keyValuePair.Key;
				float weight = keyValuePair.Value * other.AttractionStrength;
				// Dividing by the total makes the raw weights sum to 1: with weights 0.5 and 0.25,
				// the first becomes 0.667 times that neighbour's AttractionStrength.
				weight /= totalWeight;
				// A controller whose own AttractionStrength exceeds 1 is pulled proportionally
				// less by others.
				weight /= Mathf.Max(AttractionStrength, 1f);
				Vector3 toOther = other.transform.position - base.transform.position;
				Vector3 normalized = toOther.normalized;
				// The aim point sits TargetDistance short of the neighbour on the line between
				// them, so closer flockers are pushed apart and farther ones drawn in.
				Vector3 desiredPosition = other.transform.position - normalized * TargetDistance;
				Velocity += (desiredPosition - base.transform.position) * weight * PositionInfluence * deltaTime;
				TargetDirection = Vector3.Lerp(TargetDirection, other.TargetDirection, weight * VelocityInfluence * deltaTime);
			}
			// The tether to the start point is applied only when there are neighbours.
			Velocity += (_initialPosition - base.transform.position) * InitialPositionInfluence * deltaTime;
		}
		TargetDirection.Normalize();
		Vector3 target = TargetDirection * TargetSpeed;
		Velocity = Vector3.MoveTowards(Velocity, target, Thrust * Time.deltaTime);
		float sqrMagnitude = Velocity.sqrMagnitude;
		// If speed exceeds the cap, velocity is rescaled to exactly MaximumSpeed; a length of 5
		// with a cap of 3 keeps its direction at length 3.
		if (sqrMagnitude > MaximumSpeed * MaximumSpeed)
		{
			sqrMagnitude = Mathf.Sqrt(sqrMagnitude);
			Velocity /= sqrMagnitude;
			Velocity *= MaximumSpeed;
		}
		GetComponent<Rigidbody>().velocity = Velocity;
		if (Time.time > _nextDirectionChange)
		{
			SetNextDirection();
		}
	}

	private void OnDestroy()
	{
		if (_flockers != null && _flockers.Controllers != null)
		{
			// Removal stops other controllers picking this one up on their next neighbour scan.
			_flockers.Controllers.Remove(this);
		}
	}
}
