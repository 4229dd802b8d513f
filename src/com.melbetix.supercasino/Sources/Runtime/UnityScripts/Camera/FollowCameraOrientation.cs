/*
 * After other updates each frame, snaps this object to the camera motor's position and the main
 * camera's rotation, doing nothing while either is missing.
 */
using UnityEngine;

using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Global;

public class FollowCameraOrientation : MonoBehaviour
{
    public Transform HoldAnchor;
    public bool FollowPosition = true;

    private void LateUpdate()
    {
        if (CameraMotor.Instance != null && Camera.main != null)
        {
            if (FollowPosition)
            {
                // The offset puts HoldAnchor, not this pivot, on the camera point; without an
                // anchor the pivot goes there.
                Vector3 offset = (HoldAnchor != null) ? HoldAnchor.transform.position - transform.position : Vector3.zero;
                transform.position = CameraMotor.Instance.CameraTransform.position - offset;
            }
            
            transform.rotation = Camera.main.transform.rotation;
        }
    }
}
