/*
 * Adds a single per-object boolean flag, true by default, as a component.
 */
using UnityEngine;

public class ZoneCaptureSettings : MonoBehaviour
{
    public bool DoNotCaptureMe = true;
}
