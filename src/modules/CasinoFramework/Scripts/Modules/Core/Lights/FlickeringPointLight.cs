/*
 * Makes a Light flicker by chasing random range and intensity targets, re-rolled at random
 * intervals between _minDuration and _maxDuration. If a FadeLightAtDistance sits on the same
 * object, it is disabled and instead fed the flickered intensity each frame, so distance fading
 * still applies. Without a Light, the component disables itself.
 */
using UnityEngine;
using Melbetix.SuperLucky.Utilities;

public class FlickeringPointLight : MonoBehaviour
{
    [SerializeField] private float _lerpSpeed = 8f;
    [SerializeField] private float _minDuration = 0.1f;
    [SerializeField] private float _maxDuration = 0.5f;
    [SerializeField] private float _minRange = 2f;
    [SerializeField] private float _maxRange = 8f;
    [SerializeField] private float _minIntensity = 0.1f;
    [SerializeField] private float _maxIntensity = 0.5f;

    private float _targetRange;
    private float _targetIntensity;
    private Light _light;
    private FadeLightAtDistance _lightFader;
    private float _currentDesiredIntensity;

    private float _nextFlicker;

    private void SetFlickerTarget()
    {
        // One shared random value ties range and intensity together: 0.5 with the defaults gives
        // range 5 and intensity 0.3.
        float t = Random.value;
        _targetRange = Mathf.Lerp(_minRange, _maxRange, t);
        _targetIntensity = Mathf.Lerp(_minIntensity, _maxIntensity, t);
    }

    private void Start()
    {
        _light = GetComponent<Light>();
        if (_light != null)
        {
            _currentDesiredIntensity = _light.intensity;
        }
        else
        {
            enabled = false;
        }

        _lightFader = GetComponent<FadeLightAtDistance>();
        if (_lightFader != null)
        {
            _lightFader.enabled = false;
        }
    }

    private void Update()
    {
        // _nextFlicker starts at zero, so the first Update picks a target at once.
        if (Time.time > _nextFlicker)
        {
            _nextFlicker = Time.time + Random.Range(_minDuration, _maxDuration);
            SetFlickerTarget();
        }

        if (_light != null)
        {
            // The frame-scaled lerp eases toward the target: speed 8 at 60 fps closes about 13% of
            // the gap per frame.
            _light.range = Mathf.Lerp(_light.range, _targetRange, _lerpSpeed * Time.deltaTime);
            _currentDesiredIntensity = Mathf.Lerp(_currentDesiredIntensity, _targetIntensity, _lerpSpeed * Time.deltaTime);
            if (_lightFader != null)
            {
                _lightFader.FadeLightIfNecessary(_light, _currentDesiredIntensity);
            }
            else
            {
                _light.intensity = _currentDesiredIntensity;
            }
        }
    }
}
