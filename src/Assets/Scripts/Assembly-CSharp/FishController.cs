/*
 * Swims a rigidbody fish in eased legs from its current position to random points near its start
 * position, and turns head and tail toward the travel direction at separate speeds. BeginSwim
 * records each leg's start time, duration and endpoints. Update interpolates along the leg with
 * sine-shaped progress and starts the next leg once the duration has passed.
 */
using UnityEngine;

public class FishController : MonoBehaviour
{
	public Transform HeadLookTransform;

	public Transform TailLookTransform;

	public Vector3 SwimDistances = Vector3.one;

	public RangeValue SwimDuration = new RangeValue(1f, 1.5f);

	public float HeadLerpSpeed = 4f;

	public float TailLerpSpeed = 1f;

	private float _swimBegin;

	private float _swimDuration;

	private Vector3 _initialPosition;

	private Vector3 _initialSwimPosition;

	private Vector3 _swimTarget;

	private Vector3 _lastPosition;

	private void Start()
	{
		_initialPosition = base.transform.position;
		_lastPosition = _initialPosition;
		BeginSwim();
	}

	private void BeginSwim()
	{
		_swimBegin = Time.time;
		_swimDuration = SwimDuration.RandomInRange;
		_initialSwimPosition = base.transform.position;
		// Scaling a unit-sphere point per axis keeps targets inside an ellipsoid with
		// SwimDistances as radii; (2,1,2) allows ±2 in x and z but only ±1 in y around the start.
		_swimTarget = _initialPosition + Vector3.Scale(Random.insideUnitSphere, SwimDistances);
	}

	private void RotateTransform(Transform trans, Quaternion targetRotation, float lerpSpeed)
	{
		if (trans != null)
		{
			// When the part has a Rigidbody, its rotation is read and then set through
			// MoveRotation so physics stays in step; otherwise the transform is rotated directly.
			Quaternion rotation = ((trans.GetComponent<Rigidbody>() == null) ? trans.rotation : trans.GetComponent<Rigidbody>().rotation);
			rotation = Quaternion.Lerp(rotation, targetRotation, lerpSpeed * Time.deltaTime);
			if (trans.GetComponent<Rigidbody>() != null)
			{
				trans.GetComponent<Rigidbody>().MoveRotation(rotation);
			}
			else
			{
				trans.rotation = rotation;
			}
		}
	}

	private void Update()
	{
		Vector3 position;
		if (Time.time > _swimBegin + _swimDuration)
		{
			// On overrun the fish snaps to the exact leg target before the next leg is rolled.
			position = _swimTarget;
			BeginSwim();
		}
		else
		{
			float progress = (Time.time - _swimBegin) / _swimDuration;
			position = Vector3.Lerp(_initialSwimPosition, _swimTarget, HelperFunctions.CalculateSineLerpProgress(progress));
		}
		GetComponent<Rigidbody>().MovePosition(position);
		// The heading comes from last frame's position, and it is skipped when unchanged because
		// LookRotation needs a non-zero vector.
		if (position != _lastPosition)
		{
			Quaternion targetRotation = Quaternion.LookRotation(position - _lastPosition);
			RotateTransform(HeadLookTransform, targetRotation, HeadLerpSpeed);
			RotateTransform(TailLookTransform, targetRotation, TailLerpSpeed);
		}
		_lastPosition = position;
	}

	private void OnDrawGizmos()
	{
		// In edit mode the box follows the object; in play mode it stays on the start point. It is
		// doubled because SwimDistances are half-extents.
		Gizmos.DrawWireCube((!Application.isPlaying) ? base.transform.position : _initialPosition, SwimDistances * 2f);
	}
}
