/*
 * Moves this object between two groups of mapped anchor transforms while keeping its pose relative
 * to the anchor it leaves. Become3D and Become2D both call ParentToAnchor with a group ID. It
 * resolves the current anchor, picks a target anchor in the requested group and places the
 * transform against it. The target is then stored in AnchorReference for later switches.
 */
using Melbetix.Unity.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class Become3d : MonoBehaviour
{
    public Transform AnchorReference;
    public bool Become3DOnStart;

    public string Anchor2DID = "anchor_2d";
    public string Anchor3DID = "anchor_3d";

    public bool Starts2D = true;

    /// <summary>
    /// Despite the name, the transform is not reparented; only its world position and rotation
    /// change.
    /// </summary>
    private void ParentToAnchor(string anchorID)
    {
        MappedTransform currentAnchor;
        if(AnchorReference == null)
        {
            // With no anchor set yet, the nearest anchor of the starting group is adopted as the
            // current one.
            var nearestAnchor = MappedTransformDictionary.FindNearest(Starts2D ? Anchor2DID : Anchor3DID, transform.position, 0.0f);
            if (nearestAnchor != null)
                AnchorReference = nearestAnchor.transform;
            currentAnchor = nearestAnchor;
        }
        else
        {
            currentAnchor = AnchorReference.GetComponent<MappedTransform>();
        }

        // look for anchor to become
        Transform gotoTransform = null;
        if (currentAnchor != null)
        {
            // The object is already in the requested group, so nothing moves.
            if(string.Equals(currentAnchor.GroupName, anchorID, System.StringComparison.OrdinalIgnoreCase))
            {
                // trying to become what i already am
                // just bail out
                return;
            }

            Become3dPointer foundPointer = currentAnchor.GetComponent<Become3dPointer>();
            // A Become3dPointer on the current anchor names its counterpart, which is used instead
            // of a distance search.
            if (foundPointer != null && foundPointer.OtherAnchor != null)
                gotoTransform = foundPointer.OtherAnchor.transform;
        }

        // otherwise, just search for which "new" anchor is closest
        if (gotoTransform == null)
        {
            var nearestNewAnchor = MappedTransformDictionary.FindNearest(anchorID, (AnchorReference != null ? AnchorReference.position : transform.position), 0.0f);
            if (nearestNewAnchor != null)
                gotoTransform = nearestNewAnchor.transform;
        }

        // Example: an object 1 unit along the old anchor's local X axis ends up 1 unit along the
        // new anchor's local X axis, turned by the same relative rotation.
        if (gotoTransform != null && gotoTransform != AnchorReference)
        {
            Vector3 localPosition;
            Quaternion localRotation;
            if(AnchorReference != null)
            {
                localPosition = AnchorReference.InverseTransformPoint(transform.position);
                localRotation = Quaternion.Inverse(AnchorReference.rotation) * transform.rotation;
            }
            else
            {
                // Without an anchor, the object's local pose is treated as relative to the target.
                localPosition = transform.localPosition;
                localRotation = transform.localRotation;
            }

            transform.position = gotoTransform.transform.TransformPoint(localPosition);
            transform.rotation = gotoTransform.transform.rotation * localRotation;

            // set the current anchor
            AnchorReference = gotoTransform.transform;
        }
    }

    public void Become3D()
    {
        this.ParentToAnchor(Anchor3DID);
    }

    public void Become2D()
    {
        this.ParentToAnchor(Anchor2DID);
    }

    public void Start()
    {
        if (Become3DOnStart)
            Become3D();
    }
}
