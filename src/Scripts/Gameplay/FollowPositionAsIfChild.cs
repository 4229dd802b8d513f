/*
 * Keeps this object at the offset in ToFollow's local space that Start captures, so it tracks the
 * target's movement, rotation and scale. Detach stops the tracking, and a null ToFollow destroys
 * this object.
 */
using UnityEngine;

public class FollowPositionAsIfChild : MonoBehaviour
{
	public Transform ToFollow;
	public bool BreakOwnership;
	
	private Vector3 _localPosition;
	private bool _stopFollowing;
	
	public void Detach()
	{
		transform.parent = null;
		_stopFollowing = true;
	}

	void Start()
	{	
		if (ToFollow == null) return;
		
		if (BreakOwnership)
		{
			transform.parent = null;
		}
		
		_localPosition = ToFollow.InverseTransformPoint(transform.position);
	}
	
	void LateUpdate()
	{
		if (ToFollow == null)
		{
			Destroy(gameObject);
			return;
		}
		
		if (!_stopFollowing)
		{
			transform.position = ToFollow.TransformPoint(_localPosition);
		}
	}
}
