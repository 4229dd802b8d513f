/*
 * Each frame, rotates the object to face along the CameraMotor camera's forward direction, or the
 * opposite direction when flipped, keeping world up.
 */
using Melbetix.SuperLucky.Camera;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    public class CopyCameraRotation : MonoBehaviour
    {
        [SerializeField]
        private bool _flipRotation = false;



        void Update ()
        {
            if(CameraMotor.Instance != null)
            {
                // Example: with _flipRotation set, forward (0,0,1) becomes (0,0,-1), so the object
                // turns its face toward the camera.
                transform.rotation = Quaternion.LookRotation(CameraMotor.Instance.transform.forward * (_flipRotation ? -1.0f: 1.0f), Vector3.up);
            }
        }
    }
}
