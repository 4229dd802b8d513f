/*
 * Slides two door transforms apart when an "Open" event arrives and back when "Close" arrives, and
 * toggles a collider on close. Start records the doors' closed positions and registers both
 * handlers. Each handler first kills any running door tweens, then tweens each door toward a
 * target derived from those recorded positions.
 */
using Melbetix.Events;
using UnityEngine;

public class BossLevelDoorHack : MonoBehaviour
{
    [SerializeField]
    Collider _playerBlockCollider;

    [SerializeField]
    Transform _doorLeft;
    [SerializeField]
    Transform _doorRight;

    [SerializeField]
    float _openDuration = 2;
    [SerializeField]
    float _closeDuration = 1;

    [SerializeField]
    float _openDistance = 16;

    Vector3 _initialLeft;
    Vector3 _initialRight;

    AbstractGoTween _doorLeftTween;
    AbstractGoTween _doorRightTween;

    /// <summary>
    /// Stops in-flight door tweens so a new open or close never competes with an older tween on the
    /// same transform.
    /// </summary>
    void KillTweens()
    {
        if (_doorLeftTween != null)
        {
            Go.removeTween(_doorLeftTween);
            _doorLeftTween = null;
        }

        if (_doorRightTween != null)
        {
            Go.removeTween(_doorRightTween);
            _doorRightTween = null;
        }
    }

    void OnOpenTrigger()
    {
        // The collider is disabled while opening and re-enabled only by the close handler.
        _playerBlockCollider.enabled = false;

        KillTweens();

        // Open targets are measured from the recorded closed positions, not the current ones. With
        // _openDistance 16, the left door goes 16 units along this object's -right axis and the
        // right door 16 units along +right.
        var openLeftPos = _initialLeft + transform.right * -_openDistance;
        _doorLeftTween = Go.to(_doorLeft, _openDuration, new GoTweenConfig().position(openLeftPos));

        var openRightPos = _initialRight + transform.right * _openDistance;
        _doorRightTween = Go.to(_doorRight, _openDuration, new GoTweenConfig().position(openRightPos));
    }

    void OnCloseTrigger()
    {
        _playerBlockCollider.enabled = true;

        KillTweens();

        _doorLeftTween = Go.to(_doorLeft, _closeDuration, new GoTweenConfig().position(_initialLeft));
        _doorRightTween = Go.to(_doorRight, _closeDuration, new GoTweenConfig().position(_initialRight));
    }

    void Start()
    {
        this.RegisterEventHandler("Open", OnOpenTrigger, true);
        this.RegisterEventHandler("Close", OnCloseTrigger, true);

        // Closed positions are captured once here, and every open and close target depends on
        // them.
        _initialLeft = _doorLeft.position;
        _initialRight = _doorRight.position;

        _playerBlockCollider.enabled = false;
    }
}
