/*
 * Solves inverse kinematics for a chain of joints linked through Parent, using numeric gradient
 * descent on each joint's world rotation instead of moving transforms directly. MoveToTarget
 * collects the chain from the called joint up to the root and snapshots every joint with
 * BeginIteration. It first bends joints that have a PlanarConstraint toward that constraint, then
 * iterates the whole chain toward the target. Trial tip positions are rebuilt from the root's
 * position plus each joint's stored bone offset, so the search only changes _currentRotation.
 * EndIteration is the one step that writes back to transforms, blending toward the solved
 * rotation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class KinematicJoint : MonoBehaviour {
    /// <summary>
    /// Bit flags, so AxisMask and AxisClampingMask can hold any mix of axes.
    /// </summary>
    public enum Axis {
        None = 0,
        X    = 1 << 0,
        Y    = 1 << 1,
        Z    = 1 << 2
    }

    /// <summary>
    /// This is compared against a squared distance, so solving stops once the tip is within about
    /// 0.316 units of the target.
    /// </summary>
    public const float ClosingDistance = 0.1f;
    /// <summary>
    /// Upper bound on solver passes per call; each pass steps every joint once on every masked
    /// axis.
    /// </summary>
    public const int MaxIterations = 50;
    /// <summary>
    /// Angle in degrees of the small trial rotations used to sample the gradient on each side.
    /// </summary>
    public const float GradientStep = 0.25f;

    /// <summary>
    /// All three axes are solved by default.
    /// </summary>
    public int AxisMask = (int)((Axis.X | Axis.Y | Axis.Z));
    /// <summary>
    /// Zero by default, so no axis is limited until bits are set; MinAngle and MaxAngle are read
    /// only for set bits, in degrees, relative to the rest pose.
    /// </summary>
    public int AxisClampingMask;
    public Vector3 MinAngle;
    public Vector3 MaxAngle;
    public KinematicJoint Parent;
    /// <summary>
    /// Multiplied by Time.deltaTime to give the blend factor in EndIteration; at 16 and a 60 fps
    /// frame, the transform moves about 27% of the way to the solved rotation.
    /// </summary>
    public float RotationLerp =16f;
    public Transform BoneEnd;
    /// <summary>
    /// When set on a joint above the called one, MoveToTarget first aims that joint's bone at this
    /// transform, limited to the bone's length.
    /// </summary>
    public Transform PlanarConstraint;
    /// <summary>
    /// _currentRotation is the world rotation being solved; _initialRotation is the transform's
    /// world rotation at snapshot time; _initialLocalRotation is the rest pose that ClampRotation
    /// measures limits from.
    /// </summary>
    Quaternion _currentRotation, _initialLocalRotation, _initialRotation;
    /// <summary>
    /// _localBoneOffset is the joint-to-BoneEnd vector in the joint's own frame; the other two
    /// store, per axis, the last gradient and the accumulated step speed.
    /// </summary>
    Vector3 _localBoneOffset, _oldGradientVector, _speedVector;
    /// <summary>
    /// Stops the snapshot from being retaken if BeginIteration runs again before EndIteration.
    /// </summary>
    bool _iterationStarted;

    /// <summary>
    /// Projects point onto the segment and clamps to its ends. For example, start (0,0,0), end
    /// (2,0,0) and point (3,1,0) give 6/4 = 1.5, which clamps to 1, so end is returned. A
    /// zero-length segment returns start.
    /// </summary>
    public static Vector3 GetNearestPoint(Vector3 start, Vector3 end, Vector3 point) {
        var a = point - start;
        var b = end - start;
        var magB = Vector3.Dot(b, b);
        var dotAB = Vector3.Dot(b, a);
        if (magB != 0) {
            var dist = Mathf.Clamp01(dotAB / magB);
            return start + b * (dist);
        } else
            return start;
    }

    /// <summary>
    /// Any value other than a single X or Y flag, including None or combined flags, reads z.
    /// </summary>
    public static float GetFloat(Vector3 vector, Axis axis) {
        switch (axis) {
            case Axis.X:
                return vector.x;
            case Axis.Y:
                return vector.y;
            case Axis.Z:
                return vector.z;
            default:
                return vector.z;
        }
    }
    /// <summary>
    /// None or combined flags leave the vector unchanged.
    /// </summary>
    public static Vector3 SetFloat(Vector3 vector, Axis axis, float value) {
        switch (axis) {
            case Axis.X:
                vector.x = value;
                break;
            case Axis.Y:
                vector.y = value;
                break;
            case Axis.Z:
                vector.z = value;
                break;
        }
        return vector;

    }
    /// <summary>
    /// Gives the local axis that trial rotations turn about; values that are not single flags fall
    /// back to forward.
    /// </summary>
    public static Vector3 GetAxisForward(Axis axis) {
        switch (axis) {
            case Axis.X:
                return Vector3.right;
            case Axis.Y:
                return Vector3.up;
            case Axis.Z:
                return Vector3.forward;
            default:
                return Vector3.forward;
        }
    }

    /// <summary>
    /// Requires BoneEnd to be assigned, since the bone offset is measured to it.
    /// </summary>
    void BeginIteration() {
        if (!_iterationStarted) {
            _iterationStarted = true;
            _currentRotation = _initialRotation = transform.rotation;
            // Stores the bone in the joint's own frame, so any trial rotation can re-rotate it.
            _localBoneOffset = Quaternion.Inverse(_currentRotation) * (BoneEnd.position - transform.position);
        }
        // Momentum is cleared on every call, even when the snapshot is kept.
        ResetSpeedAndGradient();
    }

    void ResetSpeedAndGradient() {
        _speedVector.Set(0, 0, 0);
        _oldGradientVector.Set(0, 0, 0);
    }

    void Start() {
        // This rest local rotation is the zero point that ClampRotation measures limits from.
        _initialLocalRotation = transform.localRotation;
    }

    void EndIteration() {
        _iterationStarted = false;
        // Quaternion.Lerp clamps t to 0..1, so with RotationLerp at 16, any frame longer than 1/16
        // s lands exactly on the solved rotation. Clearing the flag lets the next MoveToTarget
        // take a fresh snapshot.
        transform.rotation = Quaternion.Lerp(_initialRotation, _currentRotation, RotationLerp * Time.deltaTime);
    }

    /// <summary>
    /// Starts at the root (the last element) and walks toward element 0, adding each joint's
    /// rotated bone offset, and returns the tip of element 0's bone. Only this joint uses the trial
    /// myRotation. Each offset is turned by that joint's own world rotation, so trying a rotation
    /// on one joint does not carry the joints below it along.
    /// </summary>
    Vector3 CalculateEndPosition(List<KinematicJoint> joints, Quaternion myRotation) {
        Vector3 newPosition = joints[joints.Count - 1].transform.position;
        for (int i = joints.Count - 1; i >= 0; i--) {
            var joint = joints[i];
            var rotation = joint == this ? myRotation : joint._currentRotation;
            newPosition += rotation * joint._localBoneOffset;
        }
        return newPosition;
    }

    Vector3 CalculateEndPosition(List<KinematicJoint> joints) {
        return CalculateEndPosition(joints, _currentRotation);
    }

    /// <summary>
    /// Same walk, but it stops after adding this joint's offset, which gives the end of this
    /// joint's bone.
    /// </summary>
    Vector3 CalculateBoneEndPosition(List<KinematicJoint> joints) {
        Vector3 newPosition = joints[joints.Count - 1].transform.position;
        for (int i = joints.Count - 1; i >= 0; i--) {
            var joint = joints[i];
            newPosition += joint._currentRotation * joint._localBoneOffset;
            if (joint == this)
                break;
        }
        return newPosition;
    }

    /// <summary>
    /// Stops before adding this joint's offset, which gives the point where this joint's bone
    /// starts.
    /// </summary>
    Vector3 CalculateBoneStartPosition(List<KinematicJoint> joints) {
        Vector3 newPosition = joints[joints.Count - 1].transform.position;
        for (int i = joints.Count - 1; i >= 0; i--) {
            var joint = joints[i];
            if (joint == this)
                break;
            newPosition += joint._currentRotation * joint._localBoneOffset;
        }
        return newPosition;
    }

    float CalculateSquareDistance(List<KinematicJoint> joints, Vector3 target, Quaternion myRotation) {
        var endPosition = CalculateEndPosition(joints, myRotation);
        var vect = target - endPosition;
        return vect.sqrMagnitude;
    }
    float CalculateSquareDistance(List<KinematicJoint> joints, Vector3 target) {
        return CalculateSquareDistance(joints, target, _currentRotation);
    }

    /// <summary>
    /// Expresses the rotation relative to the parent's current rotation combined with the rest
    /// pose, clamps the selected Euler angles, and converts back to world space.
    /// </summary>
    Quaternion ClampRotation(Quaternion rotation) {
        if (Parent != null || transform.parent != null) {
            Quaternion parentRotation;
            // Limits apply only when the transform has a scene parent; a joint linked only through
            // Parent is returned unclamped.
            if (transform.parent != null)
                parentRotation = transform.parent.rotation * _initialLocalRotation;
            else
                return rotation;

            // eulerAngles come in 0..360, and values above 180 are folded down, so 350 becomes -10
            // and is checked against the limits as a small negative angle.
            Vector3 localEulerAngles = (Quaternion.Inverse(parentRotation) * rotation).eulerAngles;
            if ((AxisClampingMask & ((int)Axis.X)) != 0) {
                if (localEulerAngles.x > 180)
                    localEulerAngles.x -= 360;
                localEulerAngles.x = Mathf.Clamp(localEulerAngles.x, MinAngle.x, MaxAngle.x);
            }
            if ((AxisClampingMask & ((int)Axis.Y)) != 0) {
                if (localEulerAngles.y > 180)
                    localEulerAngles.y -= 360;
                localEulerAngles.y = Mathf.Clamp(localEulerAngles.y, MinAngle.y, MaxAngle.y);
            }
            if ((AxisClampingMask & ((int)Axis.Z)) != 0) {
                if (localEulerAngles.z > 180)
                    localEulerAngles.z -= 360;
                localEulerAngles.z = Mathf.Clamp(localEulerAngles.z, MinAngle.z, MaxAngle.z);
            }
            return parentRotation * Quaternion.Euler(localEulerAngles);
        } else
            return rotation;
    }

    /// <summary>
    /// Estimates the gradient on one axis by central difference, turning this joint 0.25 degrees
    /// each way and comparing the squared tip-to-target distances.
    /// </summary>
    void DoIteration(List<KinematicJoint> joints, Vector3 target, Axis axis) {
        //moving in gradient direction
        var axisForward = GetAxisForward(axis);
        //get our gradient vector by comparing positions of joint after moving it in both direction by a small amount
        var forwardRotation = _currentRotation * Quaternion.AngleAxis(GradientStep, axisForward);
        var backRotation = _currentRotation*Quaternion.AngleAxis(-GradientStep, axisForward);

        var forwardEndPosition = CalculateEndPosition(joints, forwardRotation);
        var backEndPosition = CalculateEndPosition(joints, backRotation);
        var forwardSqrDist = (target - forwardEndPosition).sqrMagnitude;
        var backSqrDist = (target - backEndPosition).sqrMagnitude;
        // Positive when turning forward brings the tip closer to the target.
        var gradientValue = backSqrDist - forwardSqrDist;
        //accumulating speed while the gradient keeps its sign, resetting it when the sign changes
        var lastGradient = GetFloat(_oldGradientVector, axis);
        var speed = GetFloat(_speedVector, axis);
        float adjustment = 0;
        // Math.Sign of the reset value 0 is 0, so after a reset the first nonzero gradient counts
        // as a sign change: speed drops to 0 and that call only records the gradient. If later
        // gradients are 0.4 and then 0.3, speed grows to 0.4 and then 0.7.
        if (Math.Sign(gradientValue) != Math.Sign(lastGradient)) {
            adjustment -= speed * lastGradient / (gradientValue - lastGradient);
            speed = 0;
        } else {
            speed += gradientValue;
        }
        adjustment -= speed;
        _oldGradientVector = SetFloat(_oldGradientVector, axis, gradientValue);
        _speedVector = SetFloat(_speedVector, axis, speed);
        //applying changes
        var rotation = _currentRotation*Quaternion.AngleAxis(speed, axisForward);
        rotation = ClampRotation(rotation);
        _currentRotation = rotation;
    }

    /// <summary>
    /// Axes are stepped in X, Y, Z order, each starting from the rotation the previous axis left.
    /// </summary>
    void DoIteration(List<KinematicJoint> joints, Vector3 target) {
        if ((AxisMask & (int)(Axis.X)) != 0) {
            DoIteration(joints, target, Axis.X);
        }
        if ((AxisMask & (int)(Axis.Y)) != 0) {
            DoIteration(joints, target, Axis.Y);
        }
        if ((AxisMask & (int)(Axis.Z)) != 0) {
            DoIteration(joints, target, Axis.Z);
        }
    }

    /// <summary>
    /// Relies on BeginIteration having already run on the chain, as MoveToTarget ensures.
    /// </summary>
    void MoveToPointTarget(Vector3 target, bool finishIteration) {
        List<KinematicJoint> joints = new List<KinematicJoint>();
        // Element 0 is this joint and the last element is the root; CalculateEndPosition depends
        // on this order.
        for (var joint = this; joint != null; joint = joint.Parent)
            joints.Add(joint);

        for (int i = 0; i < joints.Count; i++) {
            joints[i].ResetSpeedAndGradient();
        }

        int iterations = 0;

        var sqrDistance = CalculateSquareDistance(joints, target);

        while (sqrDistance > ClosingDistance && iterations < MaxIterations) {
            // Each pass steps the joints from this one toward the root.
            for (int i = 0; i < joints.Count; i++) {
                var joint = joints[i];
                joint.DoIteration(joints, target);
            }
            iterations++;
            sqrDistance = CalculateSquareDistance(joints, target);
        }
        // The planar passes use false here, so their partial solutions carry into the main solve
        // without touching any transform.
        if (finishIteration)
            for (int i = joints.Count - 1; i >= 0; i--)
                joints[i].EndIteration();
    }

    /// <summary>
    /// Public entry point; only this method snapshots the chain and, through the final solve,
    /// writes the transforms.
    /// </summary>
    public void MoveToTarget(Vector3 point) {
        List<KinematicJoint> joints = new List<KinematicJoint>();
        for (var joint = this; joint != null; joint = joint.Parent)
            joints.Add(joint);

        for (int i = 0; i < joints.Count; i++) {
            joints[i].BeginIteration();
        }

        // Works root first and skips element 0, the joint this was called on.
        for (int i = joints.Count - 1; i >= 1; i--) {
            var joint = joints[i];
            if (joint.PlanarConstraint != null) {
                float chainLengthInRadius = joint._localBoneOffset.magnitude;
                Vector3 pointStart = joint.CalculateBoneStartPosition(joints);
                Vector3 pointTarget = joint.PlanarConstraint.position;
                // Moves from the bone start toward the constraint, no farther than the bone's
                // length. For example, with length 2 and the constraint 5 units away, the point
                // lies 2 units along that line.
                Vector3 pointResult = pointStart + Vector3.ClampMagnitude(pointTarget - pointStart, chainLengthInRadius);
                // Solves the sub-chain from that joint up to the root, whose tip is that joint's
                // bone end.
                joint.MoveToPointTarget(pointResult, false);
            }
        }

        MoveToPointTarget(point, true);
    }

    /// <summary>
    /// Draws the joint, bone end and constraint as a red, green and blue triangle, only when both
    /// references are set.
    /// </summary>
    void OnDrawGizmos() {
        if (PlanarConstraint != null && BoneEnd != null) {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, BoneEnd.position);

            Gizmos.color = Color.green;
            Gizmos.DrawLine(BoneEnd.position, PlanarConstraint.position);

            Gizmos.color = Color.blue;
            Gizmos.DrawLine(PlanarConstraint.position, transform.position);
        }
    }
}
