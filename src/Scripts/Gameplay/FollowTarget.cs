/*
 * Snaps this object to Target's position each LateUpdate, using MovePosition on a non-kinematic
 * Rigidbody and setting the transform otherwise.
 */
using UnityEngine;

public class FollowTarget : MonoBehaviour
{
    public Transform Target;
    public bool DiesWhenTargetIsNull;
    public GameObject AlternateObjectToDestroy;
    Rigidbody _body;

    void Start()
    {
        _body = GetComponent<Rigidbody>();
    }
	void LateUpdate()
	{
	    if (Target != null)
	    {
	        if (_body != null && !_body.isKinematic)
	        {
	            _body.MovePosition(Target.position);
	        }
	        else
	        {
	            transform.position = Target.position;
	        }
	    }
	    else if (DiesWhenTargetIsNull)
	    {
	        // Disabling keeps later frames from repeating this branch, which matters when the
	        // object destroyed is AlternateObjectToDestroy and not this one.
	        enabled = false;
	        Destroy(AlternateObjectToDestroy != null ? AlternateObjectToDestroy : gameObject);
	    }
	}
}
