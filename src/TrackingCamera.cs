/*
 * Camera motor that follows Tracking through a leash point. On each axis the leash jumps to the
 * target once the target leaves the leash box, and keeps following it for _leashTime seconds
 * afterward. The target camera position is the leash plus an offset, limited by the active
 * CameraZone and optionally by a ray. The camera moves in two stages: _lerpPosition slides toward
 * the target at a steady speed, and the transform eases toward _lerpPosition. A MoveState cycle of
 * WaitingForDirection, Moving and Stopping decides when the slide stage runs. A frames-per-second
 * label is also drawn.
 */
using UnityEngine;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Scripts.EditorHelpers;

[CopyableComponent]
public class TrackingCamera : CameraMotor {
    
    /// <summary>
    /// Moving starts from WaitingForDirection; Stopping returns to WaitingForDirection once the
    /// camera catches up with _lerpPosition.
    /// </summary>
    public enum MoveState { Stopping, Moving, WaitingForDirection }

    private bool _initialized;

    [SerializeField]
    private Vector3     _leashRadius = Vector3.one;
    [SerializeField]
    private float       _leashTime;
    [SerializeField]
    private float       _translationSpeed = 8f;
    [SerializeField]
    private float       _lerpRatio = 2f;
    [SerializeField]
    private float       _maxLerpSpeed = 4f;
    [SerializeField]
    private Vector3     _positionOffset = new Vector3(0f, 4f, 4f);
    [SerializeField]
    private float       _stopRange = 1f;
    [SerializeField]
    private float       _directionChangeThreshold = 10f;
    [SerializeField]
    private float       _pushZ = 4f;

    /// <summary>
    /// Starts 100 seconds in the past on every axis, so the leash-time window is closed when play
    /// begins.
    /// </summary>
    private Vector3     _leashTimes = -Vector3.one * 100f;
    private Vector3     _leashPosition;

    private Vector3     _lerpPosition;
    private Quaternion  _direction;

    [SerializeField]
    private MoveState   _moveState = MoveState.WaitingForDirection;
    [SerializeField]
    private Vector3     _moveVector;
    [SerializeField]
    private bool _useMoveVector;
    [SerializeField]
    private float       _playerIdleBeforeStopping = 0.75f;
    private float       _lastPlayerMove;
    private Vector3     _initialPosition;

    /// <summary>
    /// Puts the camera straight on its target with no easing. With recalculatePosition, the leash
    /// is first reset to the target and the position is computed again.
    /// </summary>
    public override void Warp(bool recalculatePosition, bool ignoreGrounded) {
        if(Tracking != null) {
            if(recalculatePosition) {
                _leashPosition = Tracking.Position;
                CalculateTargetPosition();
            }

            transform.position = _lerpPosition = _targetPosition;
        }
    }
    protected override void Awake() {
        base.Awake();
    }
    /// <summary>
    /// Places the leash and slide point on the target, so the first update doesn't start from the
    /// world origin.
    /// </summary>
    protected override void InternalStart() {
        base.InternalStart();
        if(Tracking != null) {
            _lerpPosition = _leashPosition = Tracking.Position;
        }
    }

    /// <summary>
    /// Until DoMotorUpdate sets _initialized, every call overwrites _initialPosition. That frozen
    /// value then serves as the origin of the _moveVector ray used at the end of this method.
    /// </summary>
    private void CalculateTargetPosition() {
        _targetPosition = _leashPosition + _positionOffset;

        if (!_initialized)
        {
            _initialPosition = _targetPosition;
        }

        CameraZone zone = ActiveZone;
        if(zone != null) {
            // The zone can replace the offset position entirely, for example with a fixed point or
            // a clamped point.
            _targetPosition = zone.GetNearestPoint(_targetPosition);
        }

        //Restrict camera to track on the world up vector if it's at a fixed position on the track
        if(_useMoveVector)
            _targetPosition = Melbetix.Unity.Utility.MathUtility.GetNearestPointOnRay( _initialPosition, _moveVector, _targetPosition);

    }

    //int to store the number of frames that happen in the editor
    int     _frames;
    //Float to store when the next update should occur
    float   _nextFrameTime;
    //Int to store clean frames per second
    int     _fps;
    
    /// <summary>
    /// Counts frames in one-second windows and publishes the count when a window ends.
    /// </summary>
    void    Update() {
        _frames++;
        if (Time.time > _nextFrameTime)
        {
            _fps = _frames;
            _frames = 0;
            _nextFrameTime = Time.time + 1.0f;
        }
    }

    void    OnGUI() {
        GUI.Label(new Rect(0f, 0f, 64f, 64f), _fps.ToString());
    }

    void    OnDrawGizmos() {
        Gizmos.color = Color.red;
        // The leash box spans twice the radius on each axis.
        Gizmos.DrawWireCube(_leashPosition, _leashRadius * 2f);
    }

    public override void DoMotorUpdate() {
        if(Tracking != null) {
            // move the leash along with the target.
            // the trickiness comes from when the leash is already following,
            // and then the target leaves the leash's bounding box..

            Vector3 trackingPos = Tracking.Position;

            // check x
            bool    positionOutside = Mathf.Abs(trackingPos.x - _leashPosition.x) > _leashRadius.x;
            // With radius 1, leash x at 0 and target x at 1.5, the target is outside, so the leash
            // jumps to 1.5 and the time is recorded. For the next _leashTime seconds it tracks the
            // target even inside the box.
            if(Time.time < _leashTimes.x + _leashTime || positionOutside)
                _leashPosition.x = trackingPos.x;
            if(positionOutside)
                _leashTimes.x = Time.time;

            // check y
            if(Tracking.TouchingGround) {
                // Vertical leash changes happen only while the target is grounded, so jumps don't
                // move the camera up and down.
                positionOutside = Mathf.Abs(trackingPos.y - _leashPosition.y) > _leashRadius.y;
                if(Time.time < _leashTimes.y + _leashTime || positionOutside)
                    _leashPosition.y = trackingPos.y;
                if(positionOutside)
                    _leashTimes.y = Time.time;
            }
            
            // check z
            positionOutside = Mathf.Abs(trackingPos.z - transform.position.z) < _pushZ
                || Mathf.Abs(trackingPos.z - _leashPosition.z) > _leashRadius.z;

            // On Z the target also counts as outside when it comes within _pushZ of the camera's
            // own z, which drags the leash along as the target nears the camera.
            if(Time.time < _leashTimes.z + _leashTime || positionOutside)
                _leashPosition.z = trackingPos.z;
            if(positionOutside)
                _leashTimes.z = Time.time;

            CalculateTargetPosition();

            Quaternion  lookTo;
            // No new slide step runs while Stopping or when the camera already sits on the target.
            if(_moveState != MoveState.Stopping && _targetPosition != transform.position) {
                lookTo = Quaternion.LookRotation(_targetPosition - transform.position);
                if(_moveState == MoveState.Moving) {
                    if(Tracking.LocalVelocity.sqrMagnitude > 0f)
                        _lastPlayerMove = Time.time;
                    // Stops once the heading turns more than _directionChangeThreshold degrees
                    // from the one recorded, or the player has had no local velocity for
                    // _playerIdleBeforeStopping seconds.
                    if(Quaternion.Angle(lookTo, _direction) > _directionChangeThreshold || Time.time > _lastPlayerMove + _playerIdleBeforeStopping) {
                        _moveState = MoveState.Stopping;
                        // Pulls the slide point halfway back toward the camera, so the easing
                        // stage settles sooner.
                        _lerpPosition = Vector3.Lerp(_lerpPosition, transform.position, 0.5f);
                    }
                }
                else {
                    _moveState = MoveState.Moving;
                    _direction = lookTo;
                }

                // The very first move snaps the camera onto the target and marks it initialized,
                // which also freezes _initialPosition.
                if(_initialized)
                    _lerpPosition = Vector3.MoveTowards(_lerpPosition, _targetPosition, _translationSpeed * Time.deltaTime);
                else {
                    _initialized = true;
                    transform.position = _lerpPosition = _targetPosition;
                }
            }

            Vector3     towards = _lerpPosition - transform.position;
            float       speed = towards.magnitude * _lerpRatio;
            // Speed is proportional to the remaining distance and capped. With 3 units left and a
            // ratio of 2, the speed is 6, capped to the default 4 units per second.
            transform.position = Vector3.MoveTowards(transform.position, _lerpPosition, Mathf.Min(speed, _maxLerpSpeed) * Time.deltaTime);

            // nearest target
            Vector3 diff = Tracking.Position + _positionOffset - transform.position;
            // Being within _stopRange of the ideal offset from the target forces Stopping,
            // whatever the other conditions.
            if(diff.sqrMagnitude < _stopRange * _stopRange) {
                _moveState = MoveState.Stopping;
            }

            if(_moveState == MoveState.Stopping) {
                // Once the camera is within _stopRange of the slide point, it waits for the next
                // direction.
                if((transform.position - _lerpPosition).sqrMagnitude < _stopRange * _stopRange) {
                    _moveState = MoveState.WaitingForDirection;
                }
            }
        }
    }
}
