using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    // The camera that draws the HUD over the game on a flat screen; videos, books and cutscenes turn it off or
    // narrow what it draws (subtitles on the cutscene HUD layer).
    public class FlatscreenHUDCamera : MonoBehaviour
    {
        public static FlatscreenHUDCamera Instance { get; private set; }

        [SerializeField]
        private UnityEngine.Camera _camera;

        public UnityEngine.Camera Camera
        {
            get { return _camera; }
        }

        private void Awake()
        {
            Instance = this;
            if (_camera == null)
            {
                _camera = GetComponent<UnityEngine.Camera>();
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void DisableHUDCamera()
        {
            if (_camera != null)
            {
                _camera.enabled = false;
            }
        }

        public void EnableHUDCamera()
        {
            if (_camera != null)
            {
                _camera.enabled = true;
            }
        }
    }
}
