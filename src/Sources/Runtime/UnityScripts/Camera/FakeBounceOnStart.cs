/*
 * Each time the object is enabled, it hops up from its current position and bounces to a stop. The
 * motion is simulated in Update with constant gravity, and a restitution factor is applied on each
 * landing.
 */
using UnityEngine;

public class FakeBounceOnStart : MonoBehaviour
{
    [SerializeField] private float _gravity = -32f;
    [SerializeField] private float _bounceSpeed = 8f;
    [SerializeField] private float _bounciness = 0.25f;
    [SerializeField] private float _speedToStopBouncing = 1f;

    private Vector3 _initialPosition;
    private float _y;
    private float _yVelocity;
    private bool _stopped;
    private bool _hasStarted;

    private void DoStart()
    {
        _hasStarted = true;
        _stopped = false;
        _initialPosition = transform.position;
        _y = 0f;
        _yVelocity = _bounceSpeed;
    }

    private void OnEnable()
    {
        // Defers the restart to the next Update, which captures the start position at that moment.
        _hasStarted = false;
    }

    private void Update()
    {
        if (!_hasStarted)
        {
            DoStart();
        }
        
        if (!_stopped)
        {
            _yVelocity += _gravity * Time.deltaTime;
            _y += _yVelocity * Time.deltaTime;
            if (_y < 0)
            {
                _y = 0f;
                // Each landing keeps _bounciness of the speed. Launched at 8 with 0.25, the object
                // rebounds at about 2, then about 0.5, which is under the stop threshold of 1 and
                // ends the motion.
                _yVelocity = -_yVelocity * _bounciness;
                if (Mathf.Abs(_yVelocity) < _speedToStopBouncing)
                {
                    _yVelocity = 0f;
                    _stopped = true;
                }
            }

            transform.position = _initialPosition + Vector3.up * _y;
        }
    }
}
