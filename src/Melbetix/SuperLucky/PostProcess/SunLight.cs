using UnityEngine;

namespace Melbetix.SuperLucky.PostProcess
{
    /// <summary>
    /// Marks the level's sun, the directional light that fog, time of day and lightning effects drive.
    /// </summary>
    [RequireComponent(typeof(Light))]
    public class SunLight : MonoBehaviour
    {
        public static SunLight Instance { get; private set; }

        public Light Light { get; private set; }

        private void Awake()
        {
            Light = GetComponent<Light>();
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }
    }
}
