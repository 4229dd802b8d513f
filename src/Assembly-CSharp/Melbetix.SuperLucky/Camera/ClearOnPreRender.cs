namespace Melbetix.SuperLucky.Camera
{
    using UnityEngine;

    /// <summary>
    /// This fixes a universal camera clear problem.
    /// </summary>
    /// <remarks>Sometimes the camera renders its previous depth texture for one frame, etc.</remarks>
    [RequireComponent(typeof(Camera))]
    public class ClearOnPreRender : MonoBehaviour
    {
        private Camera _myCamera;

        [SerializeField]
        private Color _clearColor = Color.black;

        private void Awake()
        {
            _myCamera = GetComponent<Camera>();
        }

        private void OnPreRender()
        {
            RenderTexture active = RenderTexture.active;
            RenderTexture.active = _myCamera.activeTexture;

            GL.Clear(true, true, _clearColor);
            RenderTexture.active = active;
        }
    }
}
