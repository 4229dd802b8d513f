/*
 * Passes its own GameObject to VisibleZoneBoundingBox.TryBoundsCapture once, when Start runs.
 */
using UnityEngine;



public class AutoCaptureMeOnStart : MonoBehaviour
{
    private void Start()
    {
        VisibleZoneBoundingBox.TryBoundsCapture(gameObject);
    }
}
