/*
 * Turns a crab-like NPC so it walks sideways toward its waypoint, or faces its target, and feeds
 * its local movement direction to the animator. Update picks a target rotation from the
 * rigidbody's horizontal velocity and eases the private _lastRotation toward it. LateUpdate then
 * writes _lastRotation onto the transform, so it runs after other Update code that may have turned
 * the transform. The state-change handler re-syncs _lastRotation with the transform after a stun.
 */
using UnityEngine;

public class NPCCrabRotationModifier : NPCModifier
{
    Quaternion _targetRotation;
    public float MovingLerpSpeed = 8.0f;
    public float IdleLerpSpeed = 4.0f;
    public float MinSpeedForSidewaysMovement = 1.0f;
    Quaternion _lastRotation;
    public string SpeedXPropertyName = "SpeedX";
    /// <summary>
    /// Stays 0 when SpeedXPropertyName is empty, which makes Update skip this parameter.
    /// </summary>
    int _speedXPropertyID;
    public string SpeedZPropertyName = "SpeedZ";
    int _speedZPropertyID;

    void Start()
    {
        _targetRotation = transform.rotation;
        _lastRotation = transform.rotation;
        if (!string.IsNullOrEmpty(SpeedXPropertyName))
        {
            _speedXPropertyID = Animator.StringToHash(SpeedXPropertyName);
        }
        if (!string.IsNullOrEmpty(SpeedZPropertyName))
        {
            _speedZPropertyID = Animator.StringToHash(SpeedZPropertyName);
        }
    }

    void OnNPCStateChanged(NPCStateChangedEvent e)
    {
        // Leaving the stunned state adopts the current transform rotation, so the ease does not
        // resume from the pre-stun heading.
        if (e.NPC.PreviousState == NPCState.Stunned)
        {
            _lastRotation = transform.rotation;
        }
    }

    void Update()
    {
        if (NPC == null)
        {
            return;
        }

        var motor = NPC.ActiveMotor;
        if (motor == null)
        {
            return;
        }

        var body = NPC.GetComponent<Rigidbody>();
        if (body == null)
        {
            return;
        }

        var velocity = body.velocity;
        velocity.y = 0;

        // Squared comparison: with the default 1.0 the threshold is 1, so a horizontal velocity of
        // (0.8, 0, 0.5), with squared length 0.89, counts as idle and keeps the previous target.
        var hasVelocity = velocity.sqrMagnitude > (MinSpeedForSidewaysMovement * MinSpeedForSidewaysMovement);
        if (hasVelocity)
        {
            if (NPC.Target != null)
            {
                var delta = NPC.Target.transform.position - transform.position;
                delta.y = 0;
                _targetRotation = Quaternion.LookRotation(delta);
            }
            else
            {
                // Tests which side, one unit along the current right axis, lies nearer the
                // waypoint. This decides whether to keep stepping right or left.
                var moveForward = _lastRotation * Vector3.right;
                var rightDestination = transform.position + moveForward;
                var leftDestination = transform.position - moveForward;

                var leftDistance = (NPC.Waypoint - leftDestination).sqrMagnitude;
                var rightDistance = (NPC.Waypoint - rightDestination).sqrMagnitude;

                var waypointDelta = NPC.Waypoint - transform.position;
                waypointDelta.y = 0;

                var waypointRotation = Quaternion.LookRotation(waypointDelta);
                var movingRight = rightDistance < leftDistance;
                // With -90 the body's right side ends up facing the waypoint, and with 90 its left
                // side.
                var angleForTurn = movingRight ? -90 : 90;

                _targetRotation = waypointRotation * Quaternion.AngleAxis(angleForTurn, Vector3.up);
            }
        }

        // The rate scales with frame time, and Quaternion.Lerp clamps the factor to 1 on long
        // frames.
        _lastRotation = Quaternion.Lerp(_lastRotation, _targetRotation, (hasVelocity ? MovingLerpSpeed : IdleLerpSpeed) * Time.deltaTime);

        var visualElement = NPC.Visual;
        if (visualElement == null)
        {
            return;
        }

        if (visualElement.Animator == null)
        {
            return;
        }

        // Expresses the NPC's forward in this transform's local frame and scales it by the visual
        // speed. X is negated before the values are sent with a 0.25 damping time.
        var localForward = Quaternion.Inverse(transform.rotation) * NPC.transform.forward;

        localForward *= visualElement.CurrentSpeed;
        localForward.x = -localForward.x;
        if (_speedXPropertyID != 0)
        {
            visualElement.Animator.SetFloat(_speedXPropertyID, localForward.x, .25f, Time.deltaTime);
        }
        if (_speedZPropertyID != 0)
        {
            visualElement.Animator.SetFloat(_speedZPropertyID, localForward.z, .25f, Time.deltaTime);
        }
    }

    void LateUpdate()
    {
        if (NPC != null && !NPC.ShouldSimulate)
        {
            return;
        }

        // Skipped only while the NPC exists and is not simulating.
        transform.rotation = _lastRotation;
    }
}
