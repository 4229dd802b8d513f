/*
 * After this camera renders, asks CameraManager to blit its temporary buffer whenever the manager
 * exists and requests it.
 */
namespace Melbetix.SuperLucky.Camera
{
    using UnityEngine;
    
    internal class CameraTempBufferBlit : MonoBehaviour
    {
        void OnPostRender()
        {
            if (CameraManager.Instance != null && CameraManager.Instance.ShouldUseTempBlit)
            {
                CameraManager.Instance.BlitTempBuffer();
            }
        }
    }
}
