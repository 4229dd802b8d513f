/*
 * Captures the world rotation at Start and reapplies it every LateUpdate, undoing rotation
 * inherited from parents.
 */
using UnityEngine;

public class FaceInitialOrientation : MonoBehaviour
{
    private Quaternion _initialRotation;
    private void Start()
    {
        _initialRotation = transform.rotation;
    }

    private void LateUpdate()
    {
        transform.rotation = _initialRotation;
    }
}
