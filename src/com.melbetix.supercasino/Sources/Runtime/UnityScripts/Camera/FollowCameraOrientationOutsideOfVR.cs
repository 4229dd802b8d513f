/*
 * Outside VR camera mode, copies the main camera's world rotation onto this object after each
 * frame's updates.
 */
using UnityEngine;
using Melbetix.SuperLucky.Global;

public class FollowCameraOrientationOutsideOfVR : MonoBehaviour
{
    private void LateUpdate()
    {
        if (!GameConfiguration.InVrCameraMode() && Camera.main != null)
        {
            transform.rotation = Camera.main.transform.rotation;
        }
    }
}
