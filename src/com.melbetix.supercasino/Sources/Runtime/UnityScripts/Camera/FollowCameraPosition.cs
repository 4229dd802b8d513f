/*
 * In VR camera mode, shifts this object each LateUpdate so HoldAnchor lands on the camera (or the
 * motor root) plus Offset. Its starting scale is multiplied by the VR camera's scale.
 */
using UnityEngine;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Camera;

public class FollowCameraPosition : MonoBehaviour
{
    public Transform HoldAnchor;
    public bool ScaleWithCamera = true;
    public Vector3 Offset = Vector3.zero;
    public bool UseRootPosition;

    private Vector3 _scale;

    private void Start()
    {
        _scale = transform.localScale;
    }

    private void LateUpdate()
    {
        if (CameraMotor.Instance != null && GameConfiguration.InVrCameraMode())
        {
            if (ScaleWithCamera)
            {
                transform.localScale = CameraManager.Instance.GetVrCamera().CameraScale * _scale;
            }
            
            Vector3 cameraPos = (UseRootPosition) ? CameraMotor.Instance.transform.position : CameraMotor.Instance.CameraTransform.position;
            // A missing anchor is replaced by this transform and stored, so later frames reuse it.
            if (HoldAnchor == null) { HoldAnchor = transform; }

            // Moving by the difference suits an anchor that moves with this object. For example,
            // an anchor at x 1, a camera at x 3 and no offset move the object by 2.
            transform.position += cameraPos - HoldAnchor.position + Offset;
        }
    }
    
}
