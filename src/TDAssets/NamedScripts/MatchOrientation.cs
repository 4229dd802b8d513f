/*
 * Each LateUpdate, sets rotation to a fraction of the target's rotation; with no target it
 * disables itself.
 */
using UnityEngine;

public class MatchOrientation : MonoBehaviour
{
	[SerializeField]
	private Transform _targetTransform;

	[SerializeField]
	private float _ratio;

	private void LateUpdate()
	{
		if (_targetTransform != null)
		{
			// Ratio 0 gives identity, 1 copies the target.
			base.transform.rotation = Quaternion.Slerp(Quaternion.identity, _targetTransform.rotation, _ratio);
		}
		else
		{
			base.enabled = false;
		}
	}
}
