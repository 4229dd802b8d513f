using UnityEngine;

// Per-bone settings for LookAtTarget's head look: speed, limits, axis mask and a linked bone that follows by a ratio.
public class HeadLookSettings : MonoBehaviour
{
    public float LerpSpeed = 5f;
    public float MaximumRotation = 60f;
    public bool UseLocalRotation;
    public bool AllowZRotation;
    public bool UseEulerMask;
    public Vector3 EulerMask = Vector3.one;
    public Transform LinkedTransform;
    public float LinkRatio = 0.5f;
}
