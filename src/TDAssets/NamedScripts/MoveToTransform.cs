/*
 * Moves the object toward a target transform at a constant speed chosen so the starting distance
 * is covered in the given duration, then parents it to the target and removes this component.
 */
using UnityEngine;

public class MoveToTransform : MonoBehaviour
{
	private Transform _targetTransform;

	private float _speed;

	/// <summary>
	/// Must run before the first LateUpdate, which reads _targetTransform; e.g. 6 units with
	/// duration 2 gives speed 3 per second.
	/// </summary>
	public void Setup(Transform target, float duration)
	{
		_targetTransform = target;
		_speed = Vector3.Distance(_targetTransform.position, base.transform.position) / duration;
	}

	private void LateUpdate()
	{
		float step = Time.deltaTime * _speed;
		Vector3 toTarget = _targetTransform.position - base.transform.position;
		// Clamps the last step to the remaining distance so the object lands on the target instead
		// of overshooting.
		if (toTarget.sqrMagnitude < step * step)
		{
			step = toTarget.magnitude;
		}
		base.transform.position += toTarget.normalized * step;
		if (Vector3.Distance(_targetTransform.position, base.transform.position) < 0.01f)
		{
			base.transform.parent = _targetTransform;
			base.transform.localPosition = Vector3.zero;
			// Only the component is destroyed; the object stays attached to the target at its
			// origin.
			Object.Destroy(this);
		}
	}
}
