/*
 * In LateUpdate, copies the CameraManager object's position and rotation onto this object, each
 * controlled by its own serialized flag.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Context
{
    public class SetTransformToCamera : MonoBehaviour
    {
        private GameObject _camera;

        [SerializeField] private bool _setPosition = true;

        [SerializeField] private bool _setRotation = true;

        void LateUpdate()
        {
            // Caches the camera object once found. Until one exists, nothing moves. A destroyed
            // camera compares equal to null, so the lookup runs again.
            if (_camera == null && Melbetix.SuperLucky.Camera.CameraManager.Instance != null)
            {
                _camera = Melbetix.SuperLucky.Camera.CameraManager.Instance.gameObject;
            }

            if (_camera != null)
            {
                if (_setPosition)
                {
                    transform.position = _camera.transform.position;
                }

                if (_setRotation)
                {
                    transform.rotation = _camera.transform.rotation;
                }
            }
        }
    }
}
