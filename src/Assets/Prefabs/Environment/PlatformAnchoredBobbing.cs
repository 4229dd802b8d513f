/*
 * Holds a rigidbody platform near a set of anchor points by applying a damped, distance-capped
 * impulse toward each anchor on every Simulate call. Start turns each serialized transform into a
 * TransformBobAnchorInfo and pairs it with a point that moves with the platform, either the
 * transform itself when it is under the platform or a new child object placed at its pose.
 * Simulate then pulls each paired point toward its anchor's target position. It can also pin the
 * platform to its starting x and z.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlatformAnchoredBobbing : LT.Platform {
    /// <summary>
    /// Pairs an anchor's target position with the point on the platform that is pulled toward it.
    /// </summary>
    public class TransformBobAnchorInfo {
        public Vector3 InitialPosition;
        public Transform TargetTransform;
        public Transform LocalTransform;
        public bool UseInitialPosition;

        public TransformBobAnchorInfo(Transform targetTransform) {
            TargetTransform = LocalTransform = targetTransform;
            InitialPosition = TargetTransform.position;
            UseInitialPosition = true;
        }

        /// <summary>
        /// A child of the platform moves with it, so its Start-time world position is used as the
        /// fixed goal; an outside transform is followed live.
        /// </summary>
        public Vector3 TargetPosition { get { return UseInitialPosition ? InitialPosition : TargetTransform.position; } }
    }

    public bool LockHorizontalPosition;
    private Vector3 _initialHorizontalPosition;

    public float ForcePerUnitOfDistance = 10f;
    public float MaxForceRatio = 2f;
    public float VelocityReductionRatio = 0.25f;

    public bool AllowDownwardForce = true;

    [SerializeField] private List<Transform> _transforms = new List<Transform>();
    private List<TransformBobAnchorInfo> _anchors = new List<TransformBobAnchorInfo>();

    protected override void Start() {
        base.Start();
        _initialHorizontalPosition = transform.position;

        for (int tb = 0; tb < _transforms.Count; tb++) {
            Transform trans = _transforms[tb];
            TransformBobAnchorInfo tbai = new TransformBobAnchorInfo(trans);
            // An outside transform does not move with the platform, so a child object is made at
            // its pose to track the platform's side of the anchor.
            if (!tbai.TargetTransform.IsChildOf(transform)) {
                tbai.UseInitialPosition = false;
                GameObject go = new GameObject(tbai.TargetTransform.name + " (Local)");
                go.transform.parent = transform;

                go.transform.position = tbai.TargetTransform.position;
                go.transform.rotation = tbai.TargetTransform.rotation;
                tbai.LocalTransform = go.transform;
            }
            _anchors.Add(tbai);
        }
    }

    protected override void Simulate(float deltaTime) {
        // Keeps the current height but snaps x and z back to the Start position and zeroes
        // horizontal velocity, so only vertical bobbing remains.
        if (LockHorizontalPosition) {
            Vector3 goal = _initialHorizontalPosition;
            goal.y = GetComponent<Rigidbody>().position.y;

            GetComponent<Rigidbody>().MovePosition(goal);

            Vector3 v = GetComponent<Rigidbody>().velocity;
            v.x = v.z = 0f;
            GetComponent<Rigidbody>().velocity = v;
        }

        for (int i = 0; i < _anchors.Count; ++i) {
            TransformBobAnchorInfo info = _anchors[i];

            if (info.TargetTransform != null) {
                // Subtracting part of the point's velocity damps the pull: with ratio 0.25 and a
                // point rising at 2 units per second, the goal is treated as 0.5 units lower.
                Vector3 toTarget = info.TargetPosition - info.LocalTransform.position - GetComponent<Rigidbody>().GetPointVelocity(info.LocalTransform.position) * VelocityReductionRatio;
                if (!AllowDownwardForce && toTarget.y < 0f) {
                    toTarget.y = 0f;
                }

                float dist = toTarget.sqrMagnitude;
                if (dist > 0f) {
                    dist = Mathf.Sqrt(dist);
                    toTarget /= dist;
                    // Strength grows with distance up to MaxForceRatio: 1 unit away gives 1 * 10 *
                    // deltaTime, 3 units away is capped to 2 * 10 * deltaTime.
                    GetComponent<Rigidbody>().AddForceAtPosition(toTarget * (Mathf.Min(dist, MaxForceRatio) * ForcePerUnitOfDistance * deltaTime), info.TargetTransform.position, ForceMode.Impulse);
                }
            }
        }
    }
}
