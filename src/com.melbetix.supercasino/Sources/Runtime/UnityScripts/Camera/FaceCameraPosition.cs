/*
 * Rotates the object to face the CameraMotor's camera, or away from it when flipped. This runs in
 * Update or LateUpdate depending on _useLateUpdate, with switches that restrict the turn to yaw or
 * to pitch.
 */
using UnityEngine;
using Melbetix.SuperLucky.Camera;

public class FaceCameraPosition : MonoBehaviour
{

    // Public Attributes
    public bool Flip { get { return _flip; } set { _flip = value; } }

    // Serialize Fields
    [SerializeField] private bool _useLateUpdate;
    [SerializeField] private bool _flip;
    [SerializeField] private bool _allowVerticalRotation = true;
    [SerializeField] private bool _allowHorizontalRotaiton = true;
    private void Update()
    {
        if (!_useLateUpdate)
        {
            DoRotation();
        }
    }

    private void LateUpdate()
    {
        if (_useLateUpdate)
        {
            DoRotation();
        }
    }

    private void DoRotation()
    {
        if (CameraMotor.Instance != null)
        {
            // Falls back to the motor's own position when it has no camera transform.
            Vector3 camPos = CameraMotor.Instance.CameraTransform != null ? CameraMotor.Instance.CameraTransform.position : CameraMotor.Instance.transform.position;
            Vector3 camDir = (camPos - this.transform.position) * (_flip ? -1 : 1);
            // Zeroing the height keeps the object upright, turning it only about the vertical
            // axis.
            if (!_allowVerticalRotation)
                camDir.y = 0;
            // Locks the horizontal direction to -Z (+Z when flipped) while keeping the height, so
            // only pitch changes. For example, a camera one unit above gives (0, 1, -1), a 45
            // degree tilt.
            if (!_allowHorizontalRotaiton)
            {
                camDir.z = _flip ? 1 : -1;
                camDir.x = 0f;
            }
            transform.rotation = Quaternion.LookRotation(camDir, Vector3.up);
        }
    }

}
