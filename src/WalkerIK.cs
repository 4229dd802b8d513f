/*
 * Animates two legs procedurally from the walker's own movement. Each frame, Update smooths the
 * travel direction, average speed and stride height. It then advances both feet and sends each
 * foot's position to its KinematicJoint. A foot stays planted until it lags behind the walker,
 * then steps to a point beside and ahead of it, lifted by the stride height. Only one foot is
 * started by the walker-level check.
 */
using UnityEngine;

public class WalkerIK : MonoBehaviour {
    /// <summary>
    /// Tracks one foot's planted or in-flight position; it reads stride height, duration and lag
    /// limits from Walker.
    /// </summary>
    class FootController {

        public float CurrentLagDistance { get; private set; }
        public Vector3 FootPositionAxis, FootStrideAxis, StrideHeightAxis;
        public float CurrentProgress;
        public Vector3 TargetPosition;
        public Vector3 CurrentPosition;
        public bool FootIsMoving;
        public WalkerIK Walker;
        /// <summary>
        /// Based on walker's ground position, rotation, feet spacing and stride.
        /// </summary>
        public Vector3 CalculateNextFootPosition(WalkerIK walker) {
            // With identity rotation, spacing 2 and stride 10, the left foot's target is the
            // ground point plus (-2, 0, 10). This uses the transform's rotation, not
            // TargetRotation.
            return walker.GroundPosition + (walker.transform.rotation * (FootPositionAxis * (walker.FeetSpacing) + FootStrideAxis * walker.Stride));
        }

        public void StartMoving() {
            FootIsMoving = true;
            CurrentLagDistance = 0;
            TargetPosition = CalculateNextFootPosition(Walker);
            CurrentProgress = 0;
        }

        public void Update() {

            if (FootIsMoving) {
                // The foot aims above its target by the stride height times the remaining
                // progress; at height 3 and progress 0.5, that is 1.5 units up, reaching 0 on
                // arrival.
                var skewedPosition = TargetPosition + StrideHeightAxis * (Walker.CurrentStrideHeight) * (1 - CurrentProgress);
                // A step lasts MaxStrideDuration seconds, then snaps to the target.
                CurrentProgress += Time.deltaTime / Walker.MaxStrideDuration;
                if (CurrentProgress >= 1) {
                    CurrentPosition = this.TargetPosition;
                    FootIsMoving = false;
                } else {
                    // Lerping from the current position with a growing t makes the foot ease in
                    // toward the moving aim point.
                    CurrentPosition = Vector3.Lerp(CurrentPosition, skewedPosition, CurrentProgress);
                }
            } else {
                //if Foot is not moving, check how far it lags behind the walker
                var expectedPosition = (TargetPosition - Walker.GroundPosition) - Walker.TargetRotation * FootPositionAxis * Walker.FeetSpacing;
                // Lag counts only when the foot is behind the travel direction; a foot ahead
                // reports zero.
                if (Vector3.Dot(expectedPosition, Walker.TargetDirection) <0)
                {
                    CurrentLagDistance = expectedPosition.magnitude;
                    if (CurrentLagDistance > Walker.MaxFootLagDistance)
                    {
                        StartMoving();
                    }
                } else
                    CurrentLagDistance = 0;
            }
        }
    }

    public Vector3 GroundOffset = Vector3.down;
    public Vector3 GroundPosition {
        get { return transform.position + GroundOffset; }
    }
    public float FeetSpacing = 2.0f;
    public float AverageSpeedLerp = 10f;
    public KinematicJoint LeftJoint, RightJoint;
    public float TargetDirectionLerp = 10f;
    public Vector3 TargetDirection { get; set; }
    public Quaternion TargetRotation { get; set; }
    public float MaxStrideHeight = 10f;
    public float StrideHeightPerUnitOfSpeed = 1f;
    public float StrideHeightLerp = 4f;
    public float MaxFootLagDistance = 2f;
    public float MinFootLagDistanceToMove = 1f;
    public float CurrentStrideHeight { get; private set; }
    public float AverageSpeed { get; private set; }
    public float Stride = 10;
    public float MaxStrideDuration = 0.5f;
    Vector3 _lastPosition;
    FootController _leftFoot, _rightFoot;
    float _distanceForNextStride;

    /// <summary>
    /// Each foot starts planted where its joint's bone currently ends.
    /// </summary>
    void SetupFoot(FootController controller, KinematicJoint joint, Vector3 positionAxis) {
        controller.Walker = this;
        controller.FootPositionAxis = positionAxis;
        controller.StrideHeightAxis = Vector3.up;
        controller.FootStrideAxis = Vector3.forward;
        controller.TargetPosition = controller.CurrentPosition = joint.BoneEnd.position;
    }

    // Use this for initialization
    void Start() {
        _lastPosition = transform.position;
        _leftFoot = new FootController();
        _rightFoot = new FootController();
        SetupFoot(_leftFoot, LeftJoint, Vector3.left);
        SetupFoot(_rightFoot, RightJoint, Vector3.right);
    }

    // Update is called once per frame
    void Update() {
        // A zero frame time would divide by zero in the speed estimate.
        if (Time.deltaTime <= 0)
            return;
        var newPosition = transform.position;
        var deltaDistance = (newPosition - _lastPosition).magnitude;
        _distanceForNextStride += deltaDistance;
        var delta = newPosition - _lastPosition;
        // Vector3.Slerp also blends length, so while standing still the direction shrinks toward
        // zero.
        TargetDirection = Vector3.Slerp(TargetDirection, delta.normalized, TargetDirectionLerp * Time.deltaTime);
        // Once the direction is short, the walker's own forward is used instead.
        if (TargetDirection.sqrMagnitude > 0.1f) {
            TargetRotation = Quaternion.LookRotation(TargetDirection);
        } else {
            TargetRotation = transform.rotation;
            TargetDirection = TargetRotation * Vector3.forward;
        }
        // Eases toward the instantaneous speed (distance over frame time).
        AverageSpeed = Mathf.Lerp(AverageSpeed, deltaDistance / Time.deltaTime, AverageSpeedLerp * Time.deltaTime);
        var newHeight = AverageSpeed * StrideHeightPerUnitOfSpeed;
        // Stride height grows with speed, capped at MaxStrideHeight; at speed 5 and 1 per unit, it
        // eases toward 5.
        CurrentStrideHeight = Mathf.Lerp(CurrentStrideHeight, Mathf.Min(newHeight, MaxStrideHeight), StrideHeightLerp * Time.deltaTime);

        _leftFoot.Update();
        _rightFoot.Update();
        LeftJoint.MoveToTarget(_leftFoot.CurrentPosition);
        RightJoint.MoveToTarget(_rightFoot.CurrentPosition);
        _lastPosition = newPosition;

        // When both feet are planted and both lag past the lower threshold, only the foot lagging
        // more steps.
        if (!_leftFoot.FootIsMoving && !_rightFoot.FootIsMoving && _leftFoot.CurrentLagDistance > MinFootLagDistanceToMove && _rightFoot.CurrentLagDistance > MinFootLagDistanceToMove) {
                if (_leftFoot.CurrentLagDistance > _rightFoot.CurrentLagDistance)
                    _leftFoot.StartMoving();
                else
                    _rightFoot.StartMoving();
        }
    }
}
