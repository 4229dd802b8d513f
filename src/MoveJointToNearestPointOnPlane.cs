/*
 * Each frame, takes the joint's bone end (or the main camera's position), converts it into Plane's
 * local space, keeps only the components selected by MovementRestriction, and drives the joint
 * toward the result.
 */
using UnityEngine;

public class MoveJointToNearestPointOnPlane : MonoBehaviour {
    public Transform Plane;
    public KinematicJoint Joint;
    public bool RelativeToCamera = false;
    public Vector3 MovementRestriction = Vector3.right;
    void Update() {
        var point = Joint.BoneEnd.position;
        if (RelativeToCamera)
            if (Camera.main != null)
                point = Camera.main.transform.position;
        var localPlanePoint = Plane.InverseTransformPoint(point);
        // With the default (1,0,0), local (3,2,5) becomes (3,0,0).
        localPlanePoint = Vector3.Scale(localPlanePoint, MovementRestriction);
        point = Plane.TransformPoint(localPlanePoint);
        Joint.MoveToTarget(point);
    }
}
