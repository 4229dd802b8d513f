/*
 * Fires an animator trigger at random intervals, sometimes with a quick second one, and can hold
 * it back while the player is moving. Enabling starts a coroutine and disabling stops it. The
 * coroutine waits one frame so Start can find the animator and player controller, then loops while
 * the animator is set.
 */
using System.Collections;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

/**
 * Periodically trigger an animator's animation
 */
public class PeriodicAnimationTrigger : MonoBehaviour
{
    public bool DisableWhilePlayerIsMoving;
    [SerializeField]
    private string _animationTrigger;
    [SerializeField]
    private Animator _animator;
    private PlayerVisualController _playerVisualController;
    [SerializeField]
    private float _minDelay = 4f, _maxDelay = 8f;
    [SerializeField]
    private float _doubleBlinkChance = 0.35f;
    [SerializeField]
    private float _doubleBlinkDelay = 0.2f;

    void Start()
    {
        if (_animator == null)
        {
            _animator = HelperFunctions.FindComponent<Animator>(this);
        }

        _playerVisualController = HelperFunctions.FindComponent<PlayerVisualController>(this);
    }

    void OnEnable()
    {
        StartCoroutine(PeriodicAnimator());
    }

    void OnDisable()
    {
        // Stopping here and restarting in OnEnable means re-enabling never leaves two loops
        // running.
        StopAllCoroutines();
    }

    IEnumerator PeriodicAnimator()
    {
        // Wait one frame so Start has had the chance to find the animator
        yield return null;
        bool lastWasDoubleTrigger = false;
        // The first wait is always the full maximum delay. Later waits are drawn between the
        // minimum and maximum delays.
        float nextDelay = _maxDelay;
        while (_animator != null)
        {
            yield return new WaitForSeconds(nextDelay);
            // While the player's animation speed is above zero, any pending trigger is cleared
            // rather than set, so it doesn't fire late once movement stops.
            if (DisableWhilePlayerIsMoving && _playerVisualController != null && _playerVisualController.CurrentAnimSpeed > 0)
            {
                if (_animator != null)
                {
                    _animator.ResetTrigger(_animationTrigger);
                }
            }
            else
            {
                if (_animator != null)
                {
                    _animator.SetTrigger(_animationTrigger);
                }
            }

            // Optionally do a double-blink
            bool doubleTrigger = !lastWasDoubleTrigger && Random.value < _doubleBlinkChance;
            // A double trigger can't follow another double, so at most two triggers come close
            // together. With the defaults, about 35% of cycles add a second trigger 0.2 s later.
            lastWasDoubleTrigger = doubleTrigger;
            nextDelay = doubleTrigger ? _doubleBlinkDelay : Random.Range(_minDelay, _maxDelay);
        }
        yield return null;
    }
}
