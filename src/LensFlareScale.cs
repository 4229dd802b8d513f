/*
 * Dims a LensFlare linearly with camera distance: full starting brightness at
 * DistanceForBrightnessOne or closer, and none at DistanceForBrightnessZero or farther.
 */
using UnityEngine;

public class LensFlareScale : MonoBehaviour {

    public float DistanceForBrightnessOne = 10f;
    public float DistanceForBrightnessZero = 200f;

    LensFlare _lensFlare;
    Camera _mainCamera;
    float _startingBrightness = 1f;
    

    void Start() {
        _lensFlare = GetComponent<LensFlare>();
        if (_lensFlare == null)
            return;
        _startingBrightness = _lensFlare.brightness;
    }

    void Update() {
        if (_mainCamera == null)
            _mainCamera = Camera.main;
        if (_lensFlare!=null && _mainCamera) {
            var fromCamera = _mainCamera.transform.position - this.transform.position;
            var distance = fromCamera.magnitude;
            // With the defaults, 105 units gives (105 - 10) / 190 = 0.5, so half brightness.
            var lerp = (distance - DistanceForBrightnessOne) / (DistanceForBrightnessZero - DistanceForBrightnessOne);
            lerp = Mathf.Clamp01(lerp);
            _lensFlare.brightness = _startingBrightness * (1f - lerp);
        }
    }
}
