/*
 * Drives a KinematicJoint chain toward a tagged transform, in Update or LateUpdate as UpdatePhase
 * selects.
 */
using UnityEngine;

public class MoveJointToTransform : MonoBehaviour {
    public enum UpdatePhaseType {
        Update,
        LateUpdate
    }
    public KinematicJoint Joint;
    public UniqueTagField Target;
    public UpdatePhaseType UpdatePhase;
    void DoUpdate() {
        // Skips the frame while either the joint or the tagged transform is missing.
        if (Joint != null && Target.TaggedTransform != null)
            Joint.MoveToTarget(Target.TaggedTransform.position);
    }
    void Update() {
        if (UpdatePhase == UpdatePhaseType.Update)
            DoUpdate();
    }
    void LateUpdate() {
        if (UpdatePhase == UpdatePhaseType.LateUpdate)
            DoUpdate();
    }
}
