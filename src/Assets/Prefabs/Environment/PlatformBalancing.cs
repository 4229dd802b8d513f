/*
 * Tilts a rigidbody platform toward a player standing on it and eases it back to its starting
 * rotation afterwards. The collision callbacks turn the player's horizontal offset from the
 * platform center into a target rotation and record the simulation time. Simulate resets the
 * target once _keepAngleAfterCollisionDuration has passed without such a contact. It then moves
 * the body a fraction of the way toward the target on each call. _target and _lastCollision are
 * the state shared between the two paths.
 */
using UnityEngine;
using Melbetix.SuperLucky.Gameplay.Player;

[RequireComponent(typeof(Rigidbody))]
public class PlatformBalancing : LT.Platform {
    [SerializeField] private bool _lockX;
    [SerializeField] private bool _lockZ;

    [SerializeField] private float _lerpSpeed = 2f;
    [SerializeField] private float _maxAngle = 45f;
    [SerializeField] private float _distanceForMaxAngle = 1f;
    [SerializeField] private float _keepAngleAfterCollisionDuration = 1f;

    private Quaternion _target = Quaternion.identity;
    private Quaternion _initialRotation;

    private float _lastCollision;

    protected override void Start() {
        base.Start();
        _initialRotation = transform.rotation;
    }

    private void OnCollisionEnter(Collision collision) {
        // Forwarding makes the very first contact tilt the platform, not only the frames that
        // follow it.
        OnCollisionStay(collision);
    }

    private void OnCollisionStay(Collision collision) {
        if (collision.contacts.Length > 0) {
            // Only contacts whose first normal has a negative y and a collider tagged Player
            // count.
            if (collision.contacts[0].normal.y < 0f && collision.collider.CompareTag("Player")) {
                PlayerController pc = collision.collider.FindComponentUpwards<PlayerController>();
                if (pc != null) {
                    Vector3 direction = collision.collider.transform.position - transform.position;
                    // Clamps each offset to plus or minus _distanceForMaxAngle and scales it to
                    // -1..1: with distance 1 and maxAngle 45, an offset of 0.5 tilts 22.5 degrees
                    // and an offset of 3 tilts the full 45.
                    direction.x = Mathf.Sign(direction.x) * Mathf.Min(Mathf.Abs(direction.x), _distanceForMaxAngle) / _distanceForMaxAngle;
                    direction.z = Mathf.Sign(direction.z) * Mathf.Min(Mathf.Abs(direction.z), _distanceForMaxAngle) / _distanceForMaxAngle;

                    if (!_lockX) {
                        // Offset along z tilts about the right axis; _lockX drops this tilt.
                        _target = Quaternion.AngleAxis(direction.z * _maxAngle, Vector3.right);
                    } else {
                        _target = Quaternion.identity;
                    }

                    if (!_lockZ) {
                        _target *= Quaternion.AngleAxis(direction.x * _maxAngle, Vector3.back);
                    }

                    // Applying the tilt after the initial rotation makes it relative to the
                    // platform's own starting orientation.
                    _target = _initialRotation * _target;
                    _lastCollision = SimTime;
                }
            }
        }
    }

    protected override void Simulate(float deltaTime) {
        if (SimTime > _lastCollision + _keepAngleAfterCollisionDuration) {
            _target = _initialRotation;
        }

        if (GetComponent<Rigidbody>().rotation != _target) {
            // Covers the fraction _lerpSpeed * deltaTime of the remaining rotation, for example 2
            // * 0.02 = 4 percent per call, so the motion slows as it nears the target.
            GetComponent<Rigidbody>().MoveRotation(Quaternion.Lerp(GetComponent<Rigidbody>().rotation, _target, _lerpSpeed * deltaTime));
        }
    }
}
