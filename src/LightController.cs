/*
 * Fades a Light, and a Renderer's material color, from the values captured by ResetProgress to
 * TargetColor and TargetIntensity over LerpDuration seconds. CompleteLerp jumps straight to the
 * targets and ends the fade.
 */
using UnityEngine;

/// <summary>
/// Controls a light to smoothly progress towards a target color and intensity.
/// </summary>
public class LightController : MonoBehaviour {
    public Light Light;
    public Renderer Renderer;
    public float TargetIntensity = 0.5f;
    public Color TargetColor = Color.white;
    public float LerpDuration = 0.15f;
    Color _initialColor;
    float _initialIntensity;
    float _progress;

    public void ResetProgress() {
        _progress = 0;
        if (Light != null) {
            // The start values come from the light; the renderer also fades from the light's
            // color.
            _initialColor = Light.color;
            _initialIntensity = Light.intensity;
        }
    }
    public void CompleteLerp() {
        _progress = 1f;
        if (Light != null) {
            Light.color = TargetColor;
            Light.intensity = TargetIntensity;
        }
        if (Renderer != null) {
            // Renderer.material gives this renderer its own material instance.
            Renderer.material.color = TargetColor;
        }
    }

    void Start() {
        if(Light == null) {
            Light = HelperFunctions.FindComponentInChildren<Light>(this);
        }
        if(Renderer == null) {
            Renderer = HelperFunctions.FindComponentInChildren<Renderer>(this);
        }
    }

    void Update() {
        if (_progress < 1) {
            // At 0.15 s and 0.05 s frames, the fade finishes in three frames; going past 1 does
            // not overshoot, because both Lerp calls clamp t.
            _progress += Time.deltaTime / LerpDuration;
            var color = Color.Lerp(_initialColor, TargetColor, _progress);
            if (Light != null) {
                Light.color = color;
                Light.intensity = Mathf.Lerp(_initialIntensity, TargetIntensity, _progress);
            }
            if (Renderer != null) {
                Renderer.material.color = color;
            }
        }
    }
}
