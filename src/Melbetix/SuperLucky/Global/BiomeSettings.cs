using UnityEngine;

namespace Melbetix.SuperLucky.Global
{
    // The level's biome: whether it is a dark environment (night, caves), which picks the lighting and effects the
    // EnvironmentEnablers turn on. One per level scene.
    public class BiomeSettings : MonoBehaviour
    {
        public static BiomeSettings Instance { get; private set; }

        public bool IsDarkEnvironment;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
