/*
 * Records the local position once at Start, then writes it as the world position in every
 * LateUpdate.
 */
using UnityEngine;

public class SetPositionAsLocalPosition : MonoBehaviour
{
	private Vector3 _localPosition;

	void Start()
	{
		_localPosition = transform.localPosition;
	}

	void LateUpdate()
	{
		transform.position = _localPosition;
	}
}
