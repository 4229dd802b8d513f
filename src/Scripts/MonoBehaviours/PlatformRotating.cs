using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class PlatformRotating : LT.Platform
{
    // Cached transform of the platform
    private Transform _transform;

    public float Radius = 2;

    // Rotation (in degrees) per second
    [SerializeField]
    private float _rotationPerSecond = 45f;

    [SerializeField]
    private Vector3 _localAxis = Vector3.up;

    protected override void Awake()
    {
        // Cache reference to the transform
        _transform = transform;

        // Call base class Awake
        base.Awake();
    }

    protected override void Simulate(float deltaTime)
    {
        // Rotate the platform about its local axis
        _transform.localRotation *= Quaternion.AngleAxis(_rotationPerSecond * deltaTime, _localAxis);
    }

    public Vector3 GetForward()
    {
        // Tangent direction: perpendicular to world up and the world-space rotation axis; the axis
        // converts with w = 0, so position doesn't affect it.
        return Vector3.Cross(Vector3.up, transform.localToWorldMatrix * _localAxis).normalized;
    }

    public float GetSurfaceVelocity()
    {
        // Arc speed is radius times angular speed in radians, scaled by local y; Radius 2 at 45°/s
        // gives about 1.57 units/s.
        return Radius * Mathf.Deg2Rad * _rotationPerSecond * transform.localScale.y;
    }

    public void SetSpeed(float rotationPerSecond)
    {
        _rotationPerSecond = rotationPerSecond;
    }

    public float GetSpeed()
    {
        return _rotationPerSecond;
    }

}
