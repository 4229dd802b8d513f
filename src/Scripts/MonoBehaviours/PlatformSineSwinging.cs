using UnityEngine;

// Rotates a platform back and forth around an axis (initial rotation remains unchanged)
public class PlatformSineSwinging : LT.Platform
{
    // Maximum angle the platform will rotate
    [SerializeField]
    private float _angleRange = 60.0f;

    // Seconds it takes to complete one swing
    [SerializeField]
    private float _interval = 2.0f;

    // Axis local to platform object that the platform will rotate about
    [SerializeField]
    private Vector3 _localAxis = Vector3.right;

    // Effect to play when platform reaches end of rotation point and goes in opposite direction
    [SerializeField]
    private string _effectOnDirectionChange;

    [SerializeField]
    private Transform _effectAnchor;

    [SerializeField]
    private bool _effectAttached;

    [SerializeField]
    private float _maximumDistanceToPlaySound = 30.0f;

    // Cached initial rotation of the platform
    private Quaternion _initialRotation;

    // Cached current angle the platform is rotated
    private float _angle;
    private float _speed;

    private float _lastSign;
    private bool _signSet;
    private float _spawnTime;

    protected override void Start()
    {
        // Call base class Start
        base.Start();

        // Cache initial rotation
        _initialRotation = transform.rotation;
    }

    protected override void Simulate(float deltaTime)
    {
        // Figure out the new cumulative rotational angle
        float compareAngle = _angle;
        _angle = Mathf.Sin(2f * Mathf.PI / _interval * SimTime) * _angleRange;

        float sign = Mathf.Sign(_angle - compareAngle);
        
        // Rotate the platform
        transform.rotation = _initialRotation * Quaternion.AngleAxis(_angle, _localAxis);

        // Play effect on direction change
        if (sign != _lastSign)
        {
            _lastSign = sign;
            
            if (_signSet)
            {
                if (HelperFunctions.InRangeOfCamera(transform, _maximumDistanceToPlaySound))
                {
                    if (_effectAnchor == null)
                    {
                        _effectAnchor = transform;
                    }

                    EffectUtil.PlayEffect(_effectAnchor, _effectOnDirectionChange, _effectAttached, false);
                }
            } else
            {
                _signSet = true;
            }
            
        }
    }
}
