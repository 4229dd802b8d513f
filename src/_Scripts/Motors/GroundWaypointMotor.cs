/*
 * Steers a ground NPC toward a target point by shaping its horizontal velocity on each ApplyMotor
 * call. It starts from the current horizontal velocity, taken from the rigidbody or, under root
 * animation, from the velocity stored on the previous call. It can probe the ground ahead to stop
 * at edges or lift over low ledges. It then turns toward the target at a capped rate and moves the
 * velocity toward the target velocity by Acceleration or Deceleration. Vertical velocity is always
 * copied back from the rigidbody. ProcessCollision separately keeps a short-lived, mostly sideways
 * contact normal from heavier dynamic bodies.
 */
using UnityEngine;

public class GroundWaypointMotor : NPCWaypointMotor
{
    private EdgeDetector _edgeDetector;

    public float RotationSpeed = 270;
    private Quaternion _currentRotation;

    public bool ClimbSmallLedges = true;
    public float LedgeClimbHeight = 1;
    public float LedgeClimbSpeed = 4;

    public float MinimumClimbYNormal = 0.707f;

    public bool DoNotSlowDownWhileChasing;

    /// <summary>
    /// Defaults to straight up, which accepts any later contact that is more horizontal, since a
    /// candidate must have a smaller absolute y.
    /// </summary>
    private Vector3 _lastContactNormal = new Vector3(0,1,0);
    /// <summary>
    /// Starting one keep-duration in the past makes the stored normal count as expired at any
    /// positive time.
    /// </summary>
    private float _lastContactTime = -ContactKeepDuration;
    public const float ContactKeepDuration = 0.1f;
    public const float HorizontalThreshold = 0.5f;

    private Vector3 _rootMotionVelocity;

    private void Start()
    {
        _edgeDetector = HelperFunctions.EnsureComponent<EdgeDetector>(this);
    }

    private void ProcessCollision(Collision collision)
    {
        // Once 0.1 s has passed since the last accepted contact, the normal resets to up so a
        // stale side contact is dropped.
        if (Time.time > _lastContactTime + ContactKeepDuration)
        {
            _lastContactNormal.Set(0, 1, 0);
        }

        // Only non-kinematic bodies at least as heavy as this one are considered.
        if (collision.rigidbody != null && !collision.rigidbody.isKinematic && collision.rigidbody.mass >= GetComponent<Rigidbody>().mass) 
        {
            bool set = false;

            for (int i = 0; i < collision.contacts.Length; i++)
            {
                ContactPoint cp = collision.contacts[i];
                float nearness = Mathf.Abs(cp.normal.y);
                // A contact must be mostly horizontal (|y| below 0.5) and more horizontal than the
                // stored normal; with a stored y of 0.3, a contact with y 0.1 replaces it and one
                // with y 0.4 does not.
                if (nearness < HorizontalThreshold && nearness < Mathf.Abs(_lastContactNormal.y))
                {
                    set = true;
                    _lastContactNormal = cp.normal;
                    _lastContactTime = Time.time;
                }
            }

            if (set)
            {
                // Adds a full unit of transform.right on whichever side the normal already points,
                // so the result is not normalized.
                if (Vector3.Dot(transform.right, _lastContactNormal) < 0)
                {
                    _lastContactNormal -= transform.right;
                }
                else
                {
                    _lastContactNormal += transform.right;
                }
            }
        }
        
    }

    public override void ApplyMotor(Vector3 targetPoint, float deltaTime)
    {
        if (CanChangeVelocity)
        {
            Vector3 currentVelocity = GetComponent<Rigidbody>().velocity;
            if (NPC.Visual.IsRootAnimation)
            {
                // Under root animation the rigidbody velocity is never written below, so the value
                // stored on the previous call is continued.
                currentVelocity = this._rootMotionVelocity;
            }

            currentVelocity.y = 0;

            Vector3 toTarget = (targetPoint - Position);
            toTarget.y = 0;

            bool isCloseToEdge = false;
            if (NPC.CaresAboutFallingAllTheTime || (NPC.CaresAboutFallingWithTarget && NPC.Target != null))
            {
                // Probes one unit ahead along the current facing.
                _edgeDetector.Evaluate(Position + Rotation * Vector3.forward);
                if (_edgeDetector.IsCloseToEdge)
                {
                    // At an edge, the detector's ground point becomes the heading and the target
                    // speed is zeroed, so the velocity decelerates toward zero.
                    targetPoint = _edgeDetector.GroundPosition;
                    NPC.SetTargetSpeed(0f);
                    isCloseToEdge = true;
                }
                else
                {
                    // Ground height normal
                    if (_edgeDetector.GroundNormal.y > MinimumClimbYNormal)
                    {
                        // Tweak position to climb ledges
                        if (_edgeDetector.GroundPosition.y > Position.y)
                        {
                            // Check if the ledge is small enough to climb
                            if (_edgeDetector.GroundPosition.y - Position.y < LedgeClimbHeight)
                            {
                                targetPoint.y = _edgeDetector.GroundPosition.y;

                                // Make the ledge climbing smooth by attributing the rise to speed.
                                float maxLift = LedgeClimbSpeed * deltaTime;
                                // Example: for a step 0.5 above with LedgeClimbSpeed 4 and
                                // deltaTime 0.02, the lift is capped at 0.08 per call, so the
                                // climb spreads over about 7 calls instead of snapping.
                                Vector3 lift = Vector3.up * Mathf.Min(_edgeDetector.GroundPosition.y - Position.y, maxLift);
                                Position += lift;
                            }
                        }
                    }
                }
            }

            this.NPC.IsCloseToEdge = isCloseToEdge;

            Quaternion newRotation;
            if (this.RotationEnabled)
            {
                Quaternion targetRot = toTarget.sqrMagnitude > ContactKeepDuration ? Quaternion.LookRotation(toTarget, this.NPC.UpVector) : Rotation;
                // Turns at most RotationSpeed * deltaTime degrees per call, for example 270 * 0.02
                // = 5.4 degrees.
                newRotation = Quaternion.RotateTowards(Rotation, targetRot, RotationSpeed * deltaTime);
            }
            else
            {
                newRotation = Rotation;
            }

            Vector3 finalDirection = isCloseToEdge ? (targetPoint - Position).normalized : newRotation * Vector3.forward;

            float speedDampening;

            if (NPC.Target != null && DoNotSlowDownWhileChasing)
            {
                speedDampening = 1;
            }
            else
            {
                // Slows down within one unit of the target; at 0.4 units away, the target velocity
                // is 40% of TargetSpeed.
                speedDampening = isCloseToEdge ? 1 : Mathf.Min(toTarget.magnitude, 1);
            }

            Vector3 targetVelocity = finalDirection * TargetSpeed * speedDampening;

            // Example: with Acceleration 64 and deltaTime 0.02, speeding up changes the velocity
            // by at most 1.28 per call.
            float accelerationToUse = (targetVelocity.sqrMagnitude > currentVelocity.sqrMagnitude) ? Acceleration : Deceleration;
            currentVelocity = Vector3.MoveTowards(currentVelocity, targetVelocity, accelerationToUse * deltaTime);


            // Make sure y velocity remains untouched no matter what
            currentVelocity.y = GetComponent<Rigidbody>().velocity.y;

            if (!NPC.Visual.IsRootAnimation)
            {
                GetComponent<Rigidbody>().velocity = currentVelocity;
            }
            else
            {
                // Under root animation the animation drives movement, so only the speed is handed
                // to the visual and the velocity is kept for the next call.
                NPC.Visual.CurrentRootAnimationSpeed = currentVelocity.magnitude;
                this._rootMotionVelocity = currentVelocity;
            }

            if (this.RotationEnabled)
            {
                // The rotation is applied only after it has been used for finalDirection, so the
                // motion and the facing match on this call.
                Rotation = newRotation;
            }
        }
    }

    void OnDrawGizmos()
    {
        // Only draws in play mode, since the NPC and its waypoint exist only at runtime.
        if (!Application.isPlaying)
        {
            return;
        }

        if (NPC == null)
        {
            return;
        }

        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(transform.position, NPC.Waypoint);
    }

}
