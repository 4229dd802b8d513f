namespace Melbetix.SuperLucky.Camera
{
    using UnityEngine;

    /// <summary>
    /// Registers this object's collider with the camera motor so that the camera is kept out of it.
    /// </summary>
    public class CameraRepeller : MonoBehaviour
    {
        void Start()
        {
            Collider _collider = this.GetComponent<Collider>();
            if (CameraMotor.Instance != null && _collider != null)
            {
                CameraMotor.Instance.RegisterRepeller(_collider);
            }
        }
    }
}
