/*
 * Holds fog and skybox settings that can be pushed into the scene's global RenderSettings. Apply
 * copies every setting at once, including turning fog on or off. Fade only blends the fog colour
 * toward a fade colour, and only while this component is enabled and active. Start registers the
 * component with MaterialFade so it can receive Fade calls. OnDestroy removes it again, but only
 * while the game is running or a level is loading.
 */
using UnityEngine;
using Melbetix.Unity.Utility;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Audio;
using UnityEngine.Rendering;

public class ChangeFogSettingsOnEnable : MonoBehaviour, MaterialFade.IFade
{
    public bool Fog;
    public Color FogColor;
    public float FogStart;
    public float FogEnd;
    public Material Skybox;
    
    public Object Target { get { return this; } }
    public void Fade( Color fadeColor, float ratio)
    {
        // Unity's overloaded == reports a destroyed component as null, so this stops a late fade
        // callback from touching a dead object.
        if (this == null)
            return;
        
        if (gameObject != null && this.enabled && gameObject.activeInHierarchy)
        {
            if (Fog)
            {
                // Color.Lerp clamps the ratio to 0..1, so 0 gives FogColor, 1 gives fadeColor, and
                // 0.5 gives their midpoint.
                Color col = Color.Lerp(FogColor, fadeColor, ratio);
                RenderSettings.fogColor = col;
                RenderSettings.fogStartDistance = FogStart;
                RenderSettings.fogEndDistance = FogEnd;
            }
            if (RenderSettings.skybox != Skybox)
            {
                RenderSettings.skybox = Skybox;
            }
        }
    }

    public void Apply(bool applycolor= true)
    {
        // Unlike Fade, Apply also switches fog itself on or off.
        RenderSettings.fog = Fog;
        RenderSettings.skybox = Skybox;
        if (Fog)
        {
            if (applycolor)
            {
                RenderSettings.fogColor = FogColor;
                if (RenderSettings.skybox != null) {
                    // This tints the skybox material's main colour to match the fog.
                    RenderSettings.skybox.color = FogColor;
                }
            }
            RenderSettings.fogStartDistance = FogStart;
            RenderSettings.fogEndDistance = FogEnd;
        }
    }

    void OnDestroy()
    {
        if (GameConfiguration.IsGameReallyRunning || GameConfiguration.IsLoadingLevel()) {
            MaterialFade.Unlink(this);
        }
    }

    void Start()
    {
        MaterialFade.Link(this);
    }
}
