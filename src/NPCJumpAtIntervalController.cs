/*
 * Makes an NPC jump, either on a timer snapped to full music beats or when a kinematic platform it
 * lands on raises the chosen PlatformActionEvent. Any collision re-arms jumping. The first
 * kinematic rigidbody with local events becomes the tracked platform: its movement is copied onto
 * the NPC, and when JumpOnPlatformEvent is set its events replace the timer. Jumps hop between
 * grounded node positions, walking back and forth or looping. With fewer than two nodes, the NPC
 * jumps back toward its start point with optional hang time. CanJumpLock is registered as a
 * conditional lock on NPCDanceToBeat.
 */
using UnityEngine;
using Melbetix.SuperLucky.Gameplay;
using Melbetix.Unity.Events;
using Melbetix.Unity.Physics;
using Melbetix.Events;
using System.Collections.Generic;
using System;

public class NPCJumpAtIntervalController : NPCControllerElement
{
    [Tooltip("The frequency for jumping. Does not apply to jumping from a PlatformAction.")]
    public float JumpInterval = 3.0f;

    public float JumpHeight = 3.0f;

    [Tooltip("How long the jumper waits before its first jump. Does not apply to jumping from a PlatformAction.")]
    public float InitialJumpDelay;
    /// <summary>
    /// Start detaches these nodes, optionally grounds them, and copies their positions into
    /// _nodePoints, so moving the transforms afterwards has no effect.
    /// </summary>
    public List<Transform> JumpNodes = new List<Transform>();

    [Tooltip("Whether or not to move with the platforms position.")]
    public bool MoveWithPlatform = true;

    [Tooltip("Ignores JumpDelay and just listens for the specified JumpAction PlatformActionType")]
    public bool JumpOnPlatformEvent = true;

    [Tooltip("If set, this will go back through nodes instead of just looping through.")]
    public bool FlipsDirectionAtEndOfNodes = true;

    [Tooltip("Whether or not we are currently incrementing upwards (forward) through nodes or downwards.")]
    public bool MovingForward = false;
    /// <summary>
    /// HangTime only applies to jumps made with fewer than two nodes. For that many seconds,
    /// downward velocity is cancelled.
    /// </summary>
    public float HangTime = 0.0f;

    private float _nextJump = 0.0f;
    private int _nodeIndex = 0;
    private bool _canJump = false;
    private float _hangTimeRemaining = 0.0f;
    private Transform _toTrack;
    private Vector3 _trackPosition;
    private Vector3 _initialPosition = Vector3.zero;
    public PlatformActionType JumpAction = PlatformActionType.OnBeginMovementRotation;

    public bool AutoGroundNodes = true;
    private List<Vector3> _nodePoints = new List<Vector3>();

    private EventNode _lastEventNode;

    /// <summary>
    /// Integrate with npc dance to beat.
    /// </summary>
    private bool CanJumpLock()
    {
        //wait about 0.2 seconds before the beat
        if (Time.time > _nextJump - 0.2f && Time.time < _nextJump)
        {
            // Example: with _nextJump at 10.0, the lock returns true for times between 9.8 and
            // 10.0. Outside that window it returns true only while jumping is not armed.
            return true;
        }

        return !_canJump;
    }

    private void TrackEventsFor(EventNode eventNode)
    {
        // Unregistering from the previous node first keeps the handler attached to at most one
        // node.
        if (_lastEventNode != null)
        {
            _lastEventNode.RemoveEventHandler<PlatformActionEvent>(OnPlatformAction);
        }

        _lastEventNode = eventNode;

        if (_lastEventNode != null)
        {
            _lastEventNode.RegisterEventHandler<PlatformActionEvent>(OnPlatformAction);
        }
    }

    private void OnPlatformAction(PlatformActionEvent e)
    {
        // Unity's == reports a destroyed component as null. In that case the handler detaches
        // itself instead of jumping.
        if (this == null)
        {
            if (_lastEventNode != null)
            {
                _lastEventNode.RemoveEventHandler<PlatformActionEvent>(OnPlatformAction);
            }
            return;
        }
        if (!JumpOnPlatformEvent) return;

        if (e.ActionType == JumpAction)
        {
            Jump();
        }

    }

    /// <summary>
    /// Sets the next beat we can jump on
    /// </summary>
    private void SetNextJump()
    {
        // The delay is JumpInterval snapped to the nearest full beat, so the actual gap can differ
        // from JumpInterval.
        _nextJump = MusicClockSubscriber.TimeToNearestBeat(Time.time + JumpInterval, BeatType.Full);
    }

    void Start()
    {
        _initialPosition = transform.position;
        SetNextJump();

        NPCDanceToBeat danceToBeat = GetComponent<NPCDanceToBeat>();

        if (danceToBeat != null)
        {
            danceToBeat.Lock.AddLock(new ObjectLock.ConditionalLock(CanJumpLock));
        }

        for (int i = 0; i < JumpNodes.Count; i++)
        {
            var node = JumpNodes[i];
            if (node == null) continue;
            if (node != null)
            {
                // Once unparented, the node keeps its world position even if its former parent
                // moves.
                node.parent = null;     //remove the parent node
            }
            RaycastHit hitInfo;
            // The downward ray has no length limit. A node snaps to the first surface below it and
            // stays where it is if nothing is hit.
            if (AutoGroundNodes && Physics.Raycast(node.position, Vector3.down, out hitInfo))
            {
                node.position = hitInfo.point;
            }

            _nodePoints.Add(node.position);
        }
    }

    /// <summary>
    /// Launches the NPC if conditions are met
    /// </summary>
    private void Jump()
    {
        // _canJump only becomes true in OnCollisionEnter and starts false. So the NPC jumps at
        // most once per contact and not at all before its first collision.
        if (!_canJump) return;

        _canJump = false;

        // This is the vertical launch speed needed to reach JumpHeight under the magnitude of
        // scene gravity.
        float verticalSpeed = Ballistics.CalculateVerticalSpeed(JumpHeight, -Physics.gravity.y);

        if (_nodePoints.Count > 1)
        {
            _hangTimeRemaining = 0.0f;
            if (MovingForward)
            {
                _nodeIndex++;
            }
            else
            {
                _nodeIndex--;
            }

            // Example with 3 nodes moving forward from index 2: the index becomes 3. With flipping
            // it goes to 1 and moves backward; without flipping it wraps to 0.
            if (_nodeIndex >= _nodePoints.Count)
            {
                if (FlipsDirectionAtEndOfNodes)
                {
                    MovingForward = false;
                    // The two-node minimum checked above keeps these indices in range.
                    _nodeIndex = _nodePoints.Count - 2;
                }
                else
                {
                    _nodeIndex = 0;
                }
            }
            else if (_nodeIndex < 0)
            {
                if (FlipsDirectionAtEndOfNodes)
                {
                    MovingForward = true;
                    _nodeIndex = 1;
                }
                else
                {
                    _nodeIndex = _nodePoints.Count - 1;
                }
            }
            Vector3 launchVelocity = Ballistics.CalculateLaunchVelocity(transform.position, _nodePoints[_nodeIndex], -Physics.gravity.y, verticalSpeed, 5f);
            NPC.Jump(launchVelocity);
        }
        else
        {
            // Example: with JumpHeight 3 and the NPC 2 units from its start, it arcs back to the
            // start. Farther away, it does a plain vertical jump.
            if ((transform.position - _initialPosition).sqrMagnitude < JumpHeight * JumpHeight)
            {
                Vector3 launchVelocity = Ballistics.CalculateLaunchVelocity(transform.position, _initialPosition, -Physics.gravity.y, verticalSpeed, 1000f);
                NPC.Jump(launchVelocity);
            }
            else
            {
                NPC.Jump(JumpHeight);
            }
            _hangTimeRemaining = HangTime;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Any collision counts as a landing, including contact with walls.
        _canJump = true;
        // Once a platform is tracked, later collisions never switch to a different one.
        if (_lastEventNode != null)
        {
            return;
        }

        if (collision.rigidbody != null && collision.rigidbody.isKinematic)
        {
            LocalEvents localEvents = collision.rigidbody.FindLocalEvents(false);
            if (localEvents != null)
            {
                _toTrack = collision.rigidbody.transform;
                _trackPosition = _toTrack.position;
                TrackEventsFor(localEvents.Events);
            }
        }
    }

    /// <summary>
    /// Jump if conditions met
    /// </summary>
    public override void DoUpdate(float deltaTime)
    {
        if (!NPC.IsAlive) return;
        if (MoveWithPlatform && _toTrack != null)
        {
            Vector3 pos = _toTrack.position;
            // This shifts the NPC by the platform's displacement since the previous update, so the
            // NPC rides along.
            transform.position += pos - _trackPosition;
            _trackPosition = pos;
        }

        Rigidbody rigidbody = NPC.GetComponent<Rigidbody>();
        // While hang time remains, downward velocity is clamped to zero so the NPC holds its
        // height. The countdown uses Time.deltaTime.
        if (_hangTimeRemaining > 0 && rigidbody != null && !rigidbody.isKinematic)
        {
            _hangTimeRemaining -= Time.deltaTime;
            Vector3 velocity = rigidbody.velocity;
            if (velocity.y < 0)
            {
                velocity.y = 0;
            }
            rigidbody.velocity = velocity;
        }

        // Once a platform is tracked and platform events drive jumping, the timer and initial
        // delay are skipped entirely.
        if (JumpOnPlatformEvent && _lastEventNode != null) return;

        if (InitialJumpDelay > 0.0f)
        {
            // The inspector value is consumed as a countdown. When it expires, the next jump is
            // scheduled from that moment.
            InitialJumpDelay -= Time.deltaTime;
            if (InitialJumpDelay <= 0.0f)
            {
                SetNextJump();
            }
            return;
        }
        if (Time.time > _nextJump && NPC.State != NPCState.Stunned)
        {
            // The schedule moves forward before Jump is called, so the timer keeps advancing even
            // when Jump returns early because jumping is not armed.
            SetNextJump();
            Jump();
        }
        return;
    }
}
