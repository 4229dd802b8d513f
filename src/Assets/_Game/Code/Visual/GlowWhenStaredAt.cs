/*
 * Makes an object glow after the main camera has looked at it steadily for a while, then fades it
 * out after the camera looks away. Each frame Update checks whether the object is within range and
 * near the camera's view direction, advances a four-state machine, and derives a 0–1 glow ratio
 * from it. SetVisibility blends the material's emission color and an optional light's color and
 * intensity by that ratio. The state setter records when the state last changed, and the timing of
 * the fades depends on that time.
 */
using UnityEngine;

public class GlowWhenStaredAt : MonoBehaviour
{
    public enum LookState
    {
        Hidden,
        Revealing,
        Revealed,
        Hiding,
    }

    public float OffIntensity;
    public float OnIntensity = 1;

    public float FadeOutDelay = 2;
    public float FadeOutDuration = 1.5f;
    public float FadeInDuration = 1.5f;
    public float MinDurationToTrigger = 1;

    public float MaxAngleToTrigger = 15;
    public float MaxDistanceToTrigger = 20;

    public Color EmissionOffColor = Color.black;
    public Color EmissionOnColor = Color.white;

    public string EmissionColorProperty = "_EmissionColor";
    public Light GlowLight;

    private Material _material;

    private float _currentIntensity;

    private float _beginVisibleTime;
    /// <summary>
    /// Seconds of looking still needed before the glow starts; it counts down while looked at and
    /// back up while not.
    /// </summary>
    private float _lookRemaining;

    private float _lastStateChange;

    [SerializeField]
    private LookState _lookState;

    public LookState ActiveLookState
    {
        get { return _lookState; }
        set 
        { 
            if(_lookState != value)
            {
                _lookState = value;
                // The time is only recorded on a real change, so setting the same state again does
                // not restart the fade timings.
                _lastStateChange = Time.time;
            }
        }
    }

    private void SetVisibility(float ratio)
    {
        Color c = Color.Lerp(EmissionOffColor, EmissionOnColor, ratio);
        float intensity = Mathf.Lerp(OffIntensity, OnIntensity, ratio);

        if(_material != null && _material.HasProperty(EmissionColorProperty))
        {
            _material.SetColor(EmissionColorProperty, c);
        }

        if(GlowLight != null)
        {
            GlowLight.color = c;
            GlowLight.intensity = intensity;
        }
    }

	void Start ()
    {
        if(GetComponent<Renderer>() != null)
        {
            // Reading Renderer.material gives this object its own material instance, so emission
            // changes do not affect other objects sharing the material.
            _material = GetComponent<Renderer>().material;
        }
	}
	
	void Update ()
    {
        if(Camera.main == null)
        {
            return;
        }

        Vector3 lookVector = transform.position - Camera.main.transform.position;

        // Squared distances avoid a square root; the angle is between the camera's forward
        // direction and the direction to the object.
        bool valid = lookVector.sqrMagnitude < MaxDistanceToTrigger * MaxDistanceToTrigger &&
            Vector3.Angle(Camera.main.transform.forward, lookVector) < MaxAngleToTrigger;

        float ratio = 0;
        switch(ActiveLookState)
        {
            case LookState.Hidden:
                if(valid)
                {
                    ActiveLookState = LookState.Revealing;
                    _lookRemaining = MinDurationToTrigger;
                }
                break;
            case LookState.Revealing:
                if(valid)
                {
                    _lookRemaining -= Time.deltaTime;

                    if(_lookRemaining <= 0)
                    {
                        _beginVisibleTime = Time.time;
                        ActiveLookState = LookState.Revealed;
                    }
                }
                else
                {
                    // Looking away refills the countdown at the same rate, and once it is full
                    // again the reveal is dropped; ratio stays 0 throughout Revealing.
                    _lookRemaining += Time.deltaTime;
                    if(_lookRemaining >= MinDurationToTrigger)
                    {
                        ActiveLookState = LookState.Hidden;
                    }
                }
                break;
            case LookState.Revealed:
                ratio = Mathf.Clamp01((Time.time - _beginVisibleTime)/FadeInDuration);

                if(valid)
                {
                    // While looked at, the state-change time is kept current, so it marks the last
                    // moment the object was seen and fading out starts FadeOutDelay seconds after
                    // that.
                    _lastStateChange = Time.time;
                }
                else if(Time.time > _lastStateChange + FadeOutDelay)
                {
                    ActiveLookState = LookState.Hiding;
                }
                break;
            case LookState.Hiding:
                ratio = 1 - Mathf.Clamp01((Time.time - _lastStateChange)/FadeOutDuration);

                if(valid)
                {
                    // The fade-in start is moved back so the glow resumes from its current level:
                    // at ratio .4 with a 1.5-second fade-in it goes back .6 seconds, and Revealed
                    // then computes .6 / 1.5 = .4.
                    _beginVisibleTime = Time.time - ratio * FadeInDuration;
                    ActiveLookState = LookState.Revealed;
                }
                else if(Time.time > _lastStateChange + FadeOutDelay)
                {
                    ActiveLookState = LookState.Hidden;
                }
                break;
        }

        SetVisibility(ratio);
    }
}
