using UnityEngine;

// Gives a UI element a springy shake: Wobble kicks its rotation, which swings back to rest and settles.
public class UIWobble : MonoBehaviour
{
    public float Stiffness = 200f;
    public float Damping = 12f;

    private Vector3 _restAngles;
    private Vector3 _offset;
    private Vector3 _velocity;

    private void Awake()
    {
        _restAngles = transform.localEulerAngles;
    }

    public void Wobble(Vector3 amount)
    {
        _velocity += amount * Stiffness * 0.1f;
    }

    private void Update()
    {
        float dt = Time.unscaledDeltaTime;
        _velocity += (-Stiffness * _offset - Damping * _velocity) * dt;
        _offset += _velocity * dt;
        transform.localEulerAngles = _restAngles + _offset;
    }
}
