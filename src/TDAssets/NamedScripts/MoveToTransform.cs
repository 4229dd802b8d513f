using UnityEngine;

public class MoveToTransform : MonoBehaviour
{
	private Transform _targetTransform;

	private float _speed;

	public void Setup(Transform target, float duration)
	{
		_targetTransform = target;
		_speed = Vector3.Distance(_targetTransform.position, base.transform.position) / duration;
	}

	private void LateUpdate()
	{
		float num = Time.deltaTime * _speed;
		Vector3 vector = _targetTransform.position - base.transform.position;
		if (vector.sqrMagnitude < num * num)
		{
			num = vector.magnitude;
		}
		base.transform.position += vector.normalized * num;
		if (Vector3.Distance(_targetTransform.position, base.transform.position) < 0.01f)
		{
			base.transform.parent = _targetTransform;
			base.transform.localPosition = Vector3.zero;
			Object.Destroy(this);
		}
	}
}
