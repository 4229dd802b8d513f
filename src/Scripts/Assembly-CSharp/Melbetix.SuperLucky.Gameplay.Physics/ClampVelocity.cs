/*
 * Caps a Rigidbody's speed each physics step, disabling itself if there is no body and skipping
 * kinematic ones.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Physics
{
    public class ClampVelocity : MonoBehaviour
    {
        [SerializeField]
        private float _maximumSpeed = 20;

        private Rigidbody _body;

        private void Start()
        {
            _body = GetComponent<Rigidbody>();

            if (_body == null)
                enabled = false;
        }

        private void FixedUpdate()
        {
            if (_body == null)
            {
                enabled = false;
                return;
            }

            if (_body.isKinematic)
                return;

            var velocity = _body.velocity;

            // Comparing squares avoids a square root. With a maximum of 20 the limit is 400, so
            // (30,0,40), speed 50, becomes (12,0,16).
            if (velocity.sqrMagnitude <= _maximumSpeed * _maximumSpeed)
                return;

            // Cap speed.
            velocity = Vector3.ClampMagnitude(velocity, _maximumSpeed);
            _body.velocity = velocity;
        }
    }
}
