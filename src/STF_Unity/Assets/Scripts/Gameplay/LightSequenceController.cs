/*
 * Drives a group of LightController lights in one of two patterns: a repeated on/off flash of all
 * lights together, or an endless chase where one light at a time turns on and then fades off.
 * Flash and Sequence both stop any coroutine running on this component before starting their own,
 * so only one pattern runs at a time, and ActiveSequenceType records which one was started last.
 * Start blanks every light and hooks the named global events to start the chase at normal or
 * halved delay. OnEnable can also start the chase directly.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

using Melbetix.Unity.Events;

public class LightSequenceController : MonoBehaviour
{
    public enum SequenceType
    {
        None,
        Flash,
        Sequence,
    }

    public List<LightController> Lights = new List<LightController>();
    public Color OnColor = Color.white;
    public Color OffColor = Color.yellow;
    public float OnIntensity = 1f;
    public float OffIntensity;
    public float DefaultDelay = 0.35f;
    public bool AutomaticallyStart = false;
    public string StartTrigger;
    public string DoubleSpeedSequenceTrigger;

    public SequenceType ActiveSequenceType
    {
        get;
        private set;
    }

    public void SetAllLights(Color color, float intensity)
    {
        var lightsCount = Lights.Count;
        for (var i = 0; i < lightsCount; ++i)
        {
            SetLight(Lights[i], color, intensity);
        }
    }

    /// <summary>
    /// Snaps the light straight to the target by completing its lerp. Null entries in Lights are
    /// skipped.
    /// </summary>
    void SetLight(LightController light, Color color, float intensity)
    {
        if (light != null)
        {
            light.TargetColor = color;
            light.TargetIntensity = intensity;
            light.CompleteLerp();
        }
    }
    /// <summary>
    /// Restarts the light's lerp so it moves to the target over duration seconds instead of
    /// instantly.
    /// </summary>
    void SetLight(LightController light, Color color, float intensity, float duration)
    {
        if (light != null)
        {
            light.TargetColor = color;
            light.TargetIntensity = intensity;
            light.LerpDuration = duration;
            light.ResetProgress();
        }
    }

    /// <summary>
    /// All lights switch on and hold for flashHold seconds, then switch off and wait flashWait
    /// seconds, repeated howManyTimes. After it ends, ActiveSequenceType still reads Flash.
    /// </summary>
    IEnumerator FlashRoutine(int howManyTimes, float flashHold, float flashWait)
    {
        for (int i = 0; i < howManyTimes; ++i)
        {
            SetAllLights(OnColor, OnIntensity);
            yield return new WaitForSeconds(flashHold);
            SetAllLights(OffColor, OffIntensity);
            yield return new WaitForSeconds(flashWait);
        }
    }

    IEnumerator SequenceRoutine(float delayBetweenEach)
    {
        SetAllLights(OffColor, OffIntensity);

        // Loops until the component is destroyed or the coroutine is stopped. With a delay of
        // 0.35, each light fades on over 0.0875 s and stays on for 0.35 s. It then fades off over
        // 0.35 s while the next light is already on, giving overlapping tails.
        while (this != null)
        {
            // The count is read on each pass, so lights added or removed between passes take
            // effect.
            var lightCount = Lights.Count;
            if (lightCount == 0)
            {
                yield return null;
            }
            for (var i = 0; i < lightCount; ++i)
            {
                SetLight(Lights[i], OnColor, OnIntensity, delayBetweenEach * 0.25f);
                yield return new WaitForSeconds(delayBetweenEach);
                SetLight(Lights[i], OffColor, OffIntensity, delayBetweenEach);
            }
        }
    }

    public void Flash(int howManyTimes, float flashHold, float flashWait)
    {
        StopAllCoroutines();
        ActiveSequenceType = SequenceType.Flash;
        StartCoroutine(FlashRoutine(howManyTimes, flashHold, flashWait));
    }
    public void Sequence(float delayBetweenEach)
    {
        StopAllCoroutines();
        ActiveSequenceType = SequenceType.Sequence;
        StartCoroutine(SequenceRoutine(delayBetweenEach));
    }
    public void Sequence()
    {
        Sequence(DefaultDelay);
    }

    public void StopSequence()
    {
        StopAllCoroutines();
        ActiveSequenceType = SequenceType.None;
        SetAllLights(OffColor, OffIntensity);
    }

    void OnStartTrigger()
    {
        Sequence(DefaultDelay);
    }

    bool _hadDoubleSpeedTrigger;
    /// <summary>
    /// Halves DefaultDelay only on the first trigger, so 0.35 becomes 0.175. Later triggers just
    /// restart the chase at that speed.
    /// </summary>
    void OnDoubleSpeedTrigger()
    {
        if (_hadDoubleSpeedTrigger == false)
        {
            _hadDoubleSpeedTrigger = true;
            DefaultDelay *= 0.5f;
        }

        Sequence(DefaultDelay);
    }

    void Start()
    {
        SetAllLights(new Color(1,1,1,0), 0);

        if (string.IsNullOrEmpty(StartTrigger) == false)
        {
            GlobalEvents.Node.RegisterEventHandler(StartTrigger, OnStartTrigger);
        }
        if (string.IsNullOrEmpty(DoubleSpeedSequenceTrigger) == false)
        {
            GlobalEvents.Node.RegisterEventHandler(DoubleSpeedSequenceTrigger, OnDoubleSpeedTrigger);
        }
    }

    void OnEnable()
    {
        if (AutomaticallyStart)
        {
            Sequence(DefaultDelay);
        }
    }
}
