/*
 * Bobs the object along Axis on a sine wave, in local or world space.
 */
using UnityEngine;

public class SineOffset : MonoBehaviour
{
    public Vector3 Axis = Vector3.up;
    public float Frequency = 1.0f;
    public float Amplitude = 2.0f;
    public float RandomTimeOffset = 10.0f;
    public bool IsLocal = true;

    Vector3 _lastOffset = Vector3.zero;
    float _timeOffset;

    void Update()
    {

        // Frequency scales the angle in radians, so 1 gives a period of about 6.28 seconds.
        Vector3 offset = Axis * Mathf.Sin( ( Time.time + _timeOffset ) * Frequency ) * Amplitude;
        // Only the change since last frame is applied, so movement from other sources is kept.
        Vector3 addedOffset = offset - _lastOffset;

        if (IsLocal)
        {
            transform.localPosition += addedOffset;
        }
        else
        {
            transform.position += addedOffset;
        }
     
        _lastOffset = offset;
    }
}
