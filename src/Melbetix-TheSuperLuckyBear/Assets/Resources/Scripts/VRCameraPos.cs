/*
 * Publishes this object's world position to shaders as the global _VRCamPos, with w set to 1,
 * while VR camera mode is on and a camera manager exists; otherwise, and when disabled, it writes
 * the zero vector.
 */
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Global;
using UnityEngine;
using UnityEngine.Rendering;

namespace Melbetix.SuperLucky.Effects
{
    public class VRCameraPos : MonoBehaviour
    {
        private void OnDisable()
        {
            Shader.SetGlobalVector("_VRCamPos", Vector4.zero);
        }

        private void LateUpdate()
        {
            if (CameraManager.Instance != null && GameConfiguration.InVrCameraMode())
            {
                var p = transform.position;
                Shader.SetGlobalVector("_VRCamPos", new Vector4(p.x, p.y, p.z, 1.0f));
            }
            else
            {
                Shader.SetGlobalVector("_VRCamPos", Vector4.zero);
            }
        }
    }
}
