using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
    /// <summary>
    /// Draws the water ripple buffer only in frames where some <see cref="WaterRipple"/> asks for it;
    /// the water shaders read whether ripples are on from a global.
    /// </summary>
    public class WaterRippleRenderer : MonoBehaviour
    {
        public static WaterRippleRenderer Instance { get; private set; }

        private int _lastRequestFrame = -1;

        public bool RipplesActive { get; private set; }

        public void ActiveRipples()
        {
            _lastRequestFrame = Time.frameCount;
        }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        private void LateUpdate()
        {
            RipplesActive = _lastRequestFrame == Time.frameCount;
            Shader.SetGlobalFloat("_WaterRipplesActive", RipplesActive ? 1f : 0f);
        }
    }
}
