/*
 * Carries non-kinematic bodies that touch this object along with its motion. Each collision
 * records the body and its contact point in this object's local space. Each FixedUpdate first
 * drops entries not touched within ContactKeepInterval. It then moves every remaining body by how
 * far its stored point and this object's rotation have changed since the last step. Bodies with a
 * GroundCollisionTracker, and bodies whose own mover already tracks this object, are left out.
 */
using System.Collections.Generic;
using UnityEngine;

public class MoveOtherObjectsWithMe : MonoBehaviour
{
    /// <summary>
    /// Seconds that a body stays tracked after its last contact.
    /// </summary>
    public const float ContactKeepInterval = 0.15f;

    private class TrackedObject
    {
        public Rigidbody Body;
        public Vector3 LocalPosition;
        public Vector3 GlobalPosition;
        public Quaternion GlobalRotation;
        public float LastContactTime;
    }

    private List<TrackedObject> _trackedObjects = new List<TrackedObject>();
    public bool IsTracking(Rigidbody body)
    {
        for (int i = 0; i < _trackedObjects.Count; ++i)
        {
            var to = _trackedObjects[i];
            if (to.Body == body) return true;
        }
        return false;
    }
    private void Track(Rigidbody body, Vector3 point)
    {
        if (body == null) return;
        if (body.isKinematic) return;

        // Don't touch objects that track the ground with this component. Nothing will ever unset that
        if (body.GetComponent<GroundCollisionTracker>() != null)
        {
            return;
        }
        // Skipping bodies whose own mover already tracks this body keeps a pair from tracking each
        // other both ways.
        var moveWith = body.GetComponent<MoveOtherObjectsWithMe>();
        // Don't track mutual contacts
        if (moveWith != null && moveWith.IsTracking(GetComponent<Rigidbody>()))
        {
            return;
        }

        TrackedObject found = null;
        for (int i = 0; i < _trackedObjects.Count; ++i)
        {
            var to = _trackedObjects[i];
            if (to.Body == body)
            {
                found = to;
                // A body that is already tracked is first shifted by the pending motion, and only
                // then is its contact point replaced with the new one.
                ShiftObject(found);
                break;
            }
        }

        if (found == null)
        {
            // The rotation starts as this object's current rotation, so the first shift adds no
            // turn.
            found = new TrackedObject
            {
                Body = body,
                GlobalRotation = transform.rotation
            };
            _trackedObjects.Add(found);
        }

        found.GlobalPosition = point;
        found.LocalPosition = transform.InverseTransformPoint(point);
        found.LastContactTime = Time.time;
    }

    private void BringOutTheDead()
    {
        float killTime = Time.time - ContactKeepInterval;
        // With the interval at 0.15, a body last touched at 2.00 s is dropped at the first
        // FixedUpdate after 2.15 s, e.g. at 2.16, where killTime is 2.01.
        _trackedObjects.RemoveAll(to => to.Body == null || to.LastContactTime < killTime);
    }

    private void ShiftObject(TrackedObject trackedObject)
    {
        var updatedGlobalPosition = transform.TransformPoint(trackedObject.LocalPosition);
        // If this object rose 0.1 since the last shift, the stored local point maps 0.1 higher,
        // and the body is moved up by that 0.1.
        var offset = updatedGlobalPosition - trackedObject.GlobalPosition;
        trackedObject.GlobalPosition = updatedGlobalPosition;
        trackedObject.Body.transform.position += offset;

        var updatedRotation = transform.rotation;
        // The turn this object made since the last step is multiplied onto the body's rotation.
        var rotationOffset = Quaternion.Inverse(trackedObject.GlobalRotation) * updatedRotation;
        trackedObject.GlobalRotation = updatedRotation;
        trackedObject.Body.transform.rotation *= rotationOffset;
    }

    private void ShiftEverything()
    {
        for (int i = 0; i < _trackedObjects.Count; ++i)
        {
            var to = _trackedObjects[i];
            if (to.Body == null) continue;

            ShiftObject(to);
        }
    }

    private void FixedUpdate()
    {
        BringOutTheDead();
        ShiftEverything();
    }

    private void HandleCollision(Collision collision)
    {
        var rb = collision.rigidbody;
        if (rb == null) return;
        var contacts = collision.contacts;
        // Only the first contact point is used as the tracked point.
        if (contacts.Length == 0) return;
        Track(rb, contacts[0].point);
    }
    private void OnCollisionEnter(Collision collision)
    {
        HandleCollision(collision);
    }

    private void OnCollisionStay(Collision collision)
    {
        HandleCollision(collision);
    }
}
