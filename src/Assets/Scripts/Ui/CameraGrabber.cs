/*
 * At startup, assigns the camera from CameraMotor.Instance to the referenced canvas, but only when
 * the canvas has no world camera yet.
 */
using Melbetix.SuperLucky.Camera;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    public class CameraGrabber : MonoBehaviour
    {
        [SerializeField]
        private Canvas _canvasForCamera;
        void Start()
        {
            if (_canvasForCamera != null && _canvasForCamera.worldCamera == null)
            {
                _canvasForCamera.worldCamera = CameraMotor.Instance.MyCamera;
            }
        }
    }
}
