/*
 * Turns the object each LateUpdate to look at Target, optionally flipped and offset by fixed or
 * view-input-driven angles, either snapping or smoothing. ReleasingRotation lets other code take
 * over the rotation. When a release starts, the current rotation is stored, and with smoothing on
 * it is blended toward whatever the transform holds over _releaseRotationDuration seconds. When
 * the release ends, the countdown is rearmed. Without a target, view input alone drives a smoothed
 * rotation relative to world axes.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Input;
using UnityEngine;

public class FaceTarget : MonoBehaviour
{

    // Public Attributes
    public Transform Target { get { return _target; } set { _target = value; } }
    public float ReleaseDurationLeft { get; private set; }
    public bool ReleasingRotation
    {
        get { return _releasingRotation; }
        // Acts only on a real change. Leaving release rearms the countdown for the next one;
        // entering release snapshots the current rotation as the blend's starting point.
        set
        {
            if (_releasingRotation != value)
            {
                if (_releasingRotation)
                {
                    ReleaseDurationLeft = _releaseRotationDuration;
                }
                else
                {
                    _lastTrackedRotation = transform.rotation;
                }

                _releasingRotation = value;
            }
        }
    }

    // Serialize Fields
    [SerializeField] private Transform _target;
    [SerializeField] private bool _flip;
    [SerializeField] private bool _lerp;
    [SerializeField] private bool _offsetRotationByViewInput;
    [SerializeField] private bool _lerpsInRealTime;
    [SerializeField] private bool _lerpUsingActualRotation = true;
    [SerializeField] private float _lerpSpeed = 2.0f;
    /// <summary>
    /// Offsets are in degrees and applied after the look rotation; they are overwritten every frame
    /// when _offsetRotationByViewInput is set.
    /// </summary>
    [SerializeField] private Vector3 _angleOffset = Vector3.zero;
    [SerializeField] private float _releaseRotationDuration = 0.5f;
    [SerializeField] private float _maximumViewOffsetRotation = 30.0f;

    // Private Attributes
    private Quaternion _lastTrackedRotation;
    private bool _releasingRotation;

    private void Start()
    {
        _lastTrackedRotation = transform.rotation;
    }

    protected virtual void LateUpdate()
    {
        // _lerpsInRealTime switches all timing below, including the smoothing and the release
        // countdown, from Time.deltaTime to Game.SystemDeltaTime.
        float deltaTime = _lerpsInRealTime ? Game.SystemDeltaTime : Time.deltaTime;

        if (_target != null)
        {
            // The release countdown only ticks while a target exists, and stops once it reaches
            // zero or below.
            if (ReleasingRotation && ReleaseDurationLeft > 0f)
            {
                ReleaseDurationLeft -= deltaTime;
            }

            if (_offsetRotationByViewInput)
            {
                PlayerController player = PlayerController.Instance;
                if (player != null)
                {
                    // Full deflection maps to _maximumViewOffsetRotation: with 30, a view x of 0.5
                    // yields 15 degrees of yaw. The y input is negated so upward input pitches up.
                    _angleOffset.y = player.Input.ViewInput.x * _maximumViewOffsetRotation;
                    _angleOffset.x = -player.Input.ViewInput.y * _maximumViewOffsetRotation;
                }
            }

            Vector3 vectorToTarget = _target.transform.position - transform.position;
            // A zero vector has no direction for LookRotation, so the rotation is left as is when
            // the object sits exactly on the target.
            if (vectorToTarget != Vector3.zero)
            {
                vectorToTarget *= _flip ? -1 : 1;
                // Offsets are applied in the look rotation's local frame: yaw about its up axis,
                // then pitch about its right axis, then roll about its forward axis.
                Quaternion targetRotation = Quaternion.LookRotation(vectorToTarget) *
                                            Quaternion.AngleAxis(_angleOffset.y, Vector3.up) *
                                            Quaternion.AngleAxis(_angleOffset.x, Vector3.right) *
                                            Quaternion.AngleAxis(_angleOffset.z, Vector3.forward);

                if (_lerp)
                {
                    if (_lerpUsingActualRotation)
                    {
                        // When set, smoothing continues from the transform's actual rotation, so
                        // changes made by other code are respected instead of the privately
                        // tracked value.
                        _lastTrackedRotation = transform.rotation;
                    }

                    if (ReleasingRotation)
                    {
                        // The blend weight is the remaining fraction of the release time. With 0.5
                        // s total and 0.25 s left, the result sits halfway between the transform's
                        // rotation and the tracked one, and it reaches the transform's own
                        // rotation at zero.
                        _lastTrackedRotation = Quaternion.Slerp(transform.rotation, _lastTrackedRotation, Mathf.Clamp01(ReleaseDurationLeft / _releaseRotationDuration));
                    }
                    else
                    {
                        // Slerp clamps its factor. With _lerpSpeed 2 at 60 fps, each frame covers
                        // about 3.3% of the remaining angle, an ease-out that never overshoots.
                        _lastTrackedRotation = Quaternion.Slerp(_lastTrackedRotation, targetRotation, _lerpSpeed * deltaTime);
                    }
                    transform.rotation = _lastTrackedRotation;
                }
                else if (!ReleasingRotation)
                {
                    // Unsmoothed tracking leaves the rotation untouched during a release, so other
                    // code controls it.
                    transform.rotation = targetRotation;
                }

            }
        }
        else if (_offsetRotationByViewInput)
        {
            // With no target, the right stick is used as a fallback when no player controller
            // exists. This branch always smooths, regardless of _lerp.
            float x; float y;
            PlayerController player = PlayerController.Instance;

            if (player != null)
            {
                x = player.Input.ViewInput.x;
                y = player.Input.ViewInput.y;
            }
            else
            {
                x = GlobalInputManager.RightStick.X;
                y = GlobalInputManager.RightStick.Y;
            }

            _angleOffset.y = x * _maximumViewOffsetRotation;
            _angleOffset.x = -y * _maximumViewOffsetRotation;
            // The rotation here is the offset alone, measured against world axes rather than any
            // look direction.
            Quaternion targetRotation = Quaternion.AngleAxis(_angleOffset.y, Vector3.up) *
                                        Quaternion.AngleAxis(_angleOffset.x, Vector3.right) *
                                        Quaternion.AngleAxis(_angleOffset.z, Vector3.forward);

            _lastTrackedRotation = Quaternion.Slerp(_lastTrackedRotation, targetRotation, _lerpSpeed * deltaTime);
            transform.rotation = _lastTrackedRotation;
        }
    }
}
