/*
 * Swings local scale between SmallScale and BigScale on unscaled time; PulseFrequency 2 gives one
 * full pulse per second.
 */
using UnityEngine;

public class UIPulse : MonoBehaviour {

    public Vector3 SmallScale = Vector3.one, BigScale = Vector3.one * 1.2f;
    public float PulseFrequency = 2.0f;

    private void Update() {
        transform.localScale = Vector3.Lerp(SmallScale, BigScale, (Mathf.Sin(Time.unscaledTime * PulseFrequency * Mathf.PI) + 1.0f) * 0.5f);
    }
}
