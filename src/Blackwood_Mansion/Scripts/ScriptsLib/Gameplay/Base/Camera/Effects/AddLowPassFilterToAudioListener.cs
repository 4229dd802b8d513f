/*
 * Adds a low-pass filter with the configured cutoff and resonance to the scene's AudioListener,
 * and removes it when this component is destroyed.
 */
using UnityEngine;
using System.Collections;

using Melbetix.SuperLucky.Camera;

public class AddLowPassFilterToAudioListener : MonoBehaviour
{
    private AudioLowPassFilter _filter;
    [Range(0, 22000)]
    public float CutoffFrequency = 5000;
    public float LowPassResonanceQ = 1.0f;

    // Use this for initialization
    private IEnumerator Start()
    {
        // Start is a coroutine that waits frame by frame for CameraMotor.Instance, then for any
        // AudioListener, before adding the filter.
        while (CameraMotor.Instance == null)
        {
            yield return null;
        }

        AudioListener listener = null;
        do
        {
            listener = FindObjectOfType<AudioListener>();
            if (listener == null)
            {
                yield return null;
            }
        }
        while (listener == null);

        _filter = listener.gameObject.AddComponent<AudioLowPassFilter>();
        // The values are copied only once here, so later field changes do not reach the filter.
        _filter.cutoffFrequency = CutoffFrequency;
        _filter.lowpassResonanceQ = LowPassResonanceQ;
    }

    private void OnDestroy()
    {
        if (_filter != null)
        {
            Destroy(_filter);
        }
    }
}
