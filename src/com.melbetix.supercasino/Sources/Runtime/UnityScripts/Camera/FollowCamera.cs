/*
 * Polls each Update until a main camera exists, then parents this object to it once. The object is
 * placed at HoldAnchor's local position and rotation, or at the camera's origin.
 */
using UnityEngine;

public class FollowCamera : MonoBehaviour
{
    public Transform HoldAnchor;

    public bool HasParented { get; private set; }

    void TryParent()
    {
        if (Camera.main != null)
        {
            this.transform.parent = Camera.main.transform;
            this.transform.localPosition = (HoldAnchor != null) ? HoldAnchor.localPosition : Vector3.zero;
            this.transform.localRotation = (HoldAnchor != null) ? HoldAnchor.localRotation : Quaternion.identity;
            // After this, the camera is never re-queried, even if the main camera changes.
            HasParented = true;
        }
    }

    void Update()
    {
        if (!HasParented)
        {
            TryParent();
        }
    }

}
