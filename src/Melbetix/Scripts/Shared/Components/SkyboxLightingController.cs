/*
 * A lazily created singleton that dims the skybox exposure and all directional lights together by
 * a 0..1 ratio. Setup copies the skybox material into RenderSettings, so exposure changes go to
 * the copy rather than the original material. It also records each directional light's current
 * intensity as its maximum. Setup runs at Start and again whenever GameConfiguration reports that
 * all scenes have loaded. SetIntensity does nothing until Start has run.
 */
using System.Collections.Generic;
using UnityEngine;
using Melbetix.SuperLucky.Global;

[AddComponentMenu( "" )]
public class SkyboxLightingController : MonoBehaviour
{
    private class LightSettings
    {
        public float MaximumIntensity;
        public Light Light;
    }

    private static SkyboxLightingController _instance = null;
    public static SkyboxLightingController Instance
    {
        get
        {
            if (_instance == null)
            {
                // _instance is assigned only here, so the instance returned is always the one
                // created on first access.
                _instance = new GameObject("_SkyboxLightingController").AddComponent<SkyboxLightingController>();
            }

            return _instance;
        }
    }

    public Color FogColor { get; private set; }

    private Material _skyboxMaterial;
    private float _defaultExposure;
    private bool _started;
    private List<LightSettings> _lights = new List<LightSettings>();

    void Setup()
    {
        FogColor = RenderSettings.fogColor;

        Material skyboxMaterial = RenderSettings.skybox;
        if (skyboxMaterial != null)
        {
            _skyboxMaterial = new Material( skyboxMaterial );
            RenderSettings.skybox = _skyboxMaterial;

            if (_skyboxMaterial.HasProperty( "_Exposure" ))
            {
                _defaultExposure = _skyboxMaterial.GetFloat( "_Exposure" );
            }
            else
            {
                _defaultExposure = 1.0f;
            }
        }
        else
        {
            _defaultExposure = 1.0f;
            _skyboxMaterial = null;
        }

        // The list is cleared before rescanning, so lights from a previous scene aren't kept. The
        // intensities captured here become the full-brightness reference, so calling Setup while
        // dimmed records the dimmed values.
        _lights.Clear();

        Light[] lights = FindObjectsOfType<Light>();
        foreach (Light light in lights)
        {
            if (light.type != LightType.Directional)
            {
                continue;
            }

            LightSettings settings = new LightSettings
            {
                MaximumIntensity = light.intensity,
                Light = light
            };

            _lights.Add( settings );
        }
    }

    public void SetIntensity(float ratio)
    {
        if (_started == false)
        {
            return;
        }

        ratio = Mathf.Clamp01( ratio );

        if (_skyboxMaterial != null && _skyboxMaterial.HasProperty( "_Exposure" ))
        {
            // Example: ratio 0.5 with a default exposure of 1.3 sets _Exposure to 0.65 and halves
            // a light captured at 2 to 1. Ratios outside 0..1 were clamped first.
            _skyboxMaterial.SetFloat( "_Exposure", ratio * _defaultExposure );
        }

        for (int i = 0; i < _lights.Count; ++i)
        {
            LightSettings l = _lights[i];
            if (l.Light == null)
            {
                continue;
            }

            l.Light.intensity = ratio * l.MaximumIntensity;
        }
    }
    
    /// <summary>
    /// Pairs with the unsubscribe in OnDestroy, so the static event stops calling a destroyed
    /// controller.
    /// </summary>
    private void Awake()
    {
        // trigger a reset of settings on level change
        GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
    }

    private void OnDestroy()
    {

        GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
    }
    
    void Start()
    {
        _started = true;
        Setup();
    }

    void OnAllScenesLoaded()
    {
        Setup();
    }
}
