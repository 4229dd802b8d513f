// Stand-in for Unity Standard Assets image effects (UnityStandardAssets.ImageEffects): camera effects that draw nothing and keep their settings.
using System;
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    /// <summary>
    /// Draws nothing here, unlike the Standard Assets effect, which antialiases the camera image.
    /// </summary>
    public class Antialiasing : MonoBehaviour
    {
    }

    // The game's tonemapping/SSAO pass; the quality is the game's own SSAO enum.
    public class PostProcessOpaque : MonoBehaviour
    {
        public Enum SSAOSetting { get; private set; }

        public void SetSSAOSetting(Enum quality)
        {
            SSAOSetting = quality;
        }
    }
}
