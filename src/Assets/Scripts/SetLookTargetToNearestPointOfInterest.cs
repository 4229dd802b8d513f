/*
 * Keeps a LookAtTarget, looked up from this component, aimed at the nearest PointOfInterest that
 * is neither this object nor one of its descendants. Start registers CheckForTarget as repeated
 * delayed work. When no point is found, the check falls back to the camera's CenterAnchor if a
 * CameraMotor exists; otherwise it keeps the previous target. Update runs the check at once when a
 * target it saw has become null.
 */
using Melbetix.SuperLucky.Camera;
using UnityEngine;
using Melbetix.SuperLucky;

public class SetLookTargetToNearestPointOfInterest : MonoBehaviour {
  public bool OnlyTargetPlayer;
  public bool UseDefaultDistance = true;
  public bool RecalculateIfTargetIsNull = true;
  public float MaximumDistance = 10;
  private LookAtTarget _lookAtTarget;
  private bool _hadTarget;

  private void Start() {
    this._lookAtTarget = HelperFunctions.FindComponentUpwards<LookAtTarget>(this, false);
    DelayedWork.AddRepeated(new DelayedWorkAction(this, this.CheckForTarget, null), 100);
  }

  private bool TransformFilter(PointOfInterest poi) {
    return poi.transform != this.transform && !HelperFunctions.IsDeepChildOf(poi.transform, this.transform);
  }

  private void CheckForTarget() {
    if (this._lookAtTarget == null) {
      return;
    }
    // The search radius is PointOfInterest.DefaultMaximumDistance unless UseDefaultDistance is
    // cleared, in which case MaximumDistance is used.
    PointOfInterest nearestPoi = PointOfInterest.CalculateNearest(this.transform.position, this.transform.forward, UseDefaultDistance ? PointOfInterest.DefaultMaximumDistance : MaximumDistance, OnlyTargetPlayer, TransformFilter);

    if (nearestPoi != null) {
      this._lookAtTarget.LookTarget = nearestPoi.transform;
    }
    else if (CameraMotor.Instance != null) {
      this._lookAtTarget.LookTarget = CameraMotor.Instance.CenterAnchor;
    }

    // Remembers whether a target is set, so Update can tell when it is later lost.
    this._hadTarget = this._lookAtTarget.LookTarget != null;
  }

  private void Update() {
    // If no LookAtTarget was found, _hadTarget is never set, so the check stops before
    // _lookAtTarget is read.
    if (this.RecalculateIfTargetIsNull && this._hadTarget && this._lookAtTarget.LookTarget == null) {
      this.CheckForTarget();
    }
  }
}
