/*
 * Keeps a smoothed record of how this object moves each frame, and when the player touches it
 * while it moves toward them, launches the player on an arc away from it. Update keeps the
 * averaged motion and frame time that the collision handler later reads.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Physics;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Physics
{
    public class KnockBackPlayerOnCollision : Element
    {
        const float KnockbackDistance = 5;
        const float KnockbackHeight = 1;
        const float MinKnockbackSpeed = 5.0f;
        const float MaxKnockbackSpeed = 20.0f;
        const bool UseHighArc = true;
        const int MoveSamples = 10;

        float _averageDeltaTime;
        Vector3 _averageMotion;
        Vector3 _lastPosition;

        [SerializeField]
        bool _requireMovement = true;
        [SerializeField]
        float _minimumSpeed = 0.1f;

        [SerializeField]
        bool _requireAxis = true;

        void Start()
        {
            _averageDeltaTime = UnityEngine.Time.fixedDeltaTime;
        }

        void Update()
        {
            Vector3 pos = transform.position;
            Vector3 change = pos - _lastPosition;

            // Running average over about ten frames: each frame moves the average a tenth of the
            // way toward the latest displacement, so going from 0 toward 1 gives 0.1.
            _averageMotion += (change - _averageMotion) / MoveSamples;

            _averageDeltaTime += (UnityEngine.Time.deltaTime - _averageDeltaTime) / MoveSamples;

            _lastPosition = pos;
        }

        void OnCollisionEnter(Collision collision)
        {
            if (!collision.collider.CompareTag("Player"))
            {
                return;
            }

            // The negated first contact normal is the direction that the motion is checked
            // against.
            Vector3 normal = collision.contacts[0].normal;

            HandleCollision(-normal);
        }

        void HandleCollision(Vector3 normal)
        {
            if (_requireMovement)
            {
                // Dividing displacement per frame by frame time gives units per second, which is
                // compared squared to avoid a square root.
                Vector3 localMovementSpeed = _averageMotion * (1.0f / _averageDeltaTime);
                bool movingForward = localMovementSpeed.sqrMagnitude >= (_minimumSpeed * _minimumSpeed);
                if (!movingForward)
                {
                    return;
                }
            }

            Vector3 distance = _averageMotion;
            distance.y = 0;
            distance.Normalize();

            if (_requireAxis)
            {
                float dot = Vector3.Dot(normal, distance);
                // Both vectors are unit length, so 0.5 admits motion within 60 degrees of the
                // normal; zero horizontal motion normalizes to zero and is rejected.
                if (dot < 0.5f)
                {
                    return;
                }
            }

            distance *= KnockbackDistance;
            // The target is 5 units along the horizontal motion and 1 unit up, measured from the
            // origin passed below.
            distance.y = KnockbackHeight;

            Vector3 velocity = Ballistics.CalculateLaunchVelocity(
                Vector3.zero,
                distance,
                -UnityEngine.Physics.gravity.y,
                MinKnockbackSpeed,
                MaxKnockbackSpeed,
                UseHighArc
            );
            PlayerController.Instance.ForceJumpWithVelocity(velocity, PlayerJumpType.ForcedJump);
        }
    }
}
