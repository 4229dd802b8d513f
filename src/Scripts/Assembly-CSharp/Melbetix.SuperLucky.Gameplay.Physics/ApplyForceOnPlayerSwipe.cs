/*
 * Pushes this object's Rigidbody when a swipe interaction event arrives. Start caches the body and
 * removes this component if there is none, so the handler is never registered without one. Each
 * swipe is accepted and its direction is adjusted in this order: tilted upward, flattened, then
 * optionally the old velocity is cleared. The scaled result is stored in _lastForce and applied,
 * torque is added, and a light push-back reaction is set on the event.
 */
using Melbetix.SuperLucky.Interactions;
using Melbetix.SuperLucky.Gameplay.Player;
using URandom = UnityEngine.Random;

namespace Melbetix.SuperLucky.Gameplay.Physics
{
    using Events;
    using Interactions;
    using UnityEngine;

    public class ApplyForceOnPlayerSwipe : Element
    {
        [SerializeField]
        private float _force = 1.0f;

        [SerializeField]
        [Tooltip("Should tail swipe restrict vertical forces?")]
        private bool _constrainY;

        [SerializeField]
        private Vector3 _torque = Vector3.zero;

        [SerializeField]
        [Tooltip("Launch angle in degrees (0 is ignored)")]
        private float _launchAngle;

        [SerializeField]
        [Tooltip("Zero current rigidbody velocity before applying this force")]
        private bool _zeroVelocity;

        [SerializeField]
        [Tooltip("Treats the specified force as an Impulse to be applied to the rigidbody.")]
        private bool _applyForceAsImpulse;

        private Rigidbody _rb;
        private Vector3 _lastForce;

        /// <summary>
        /// Replays the stored force in the default Force mode, whatever _applyForceAsImpulse says.
        /// Before any swipe _lastForce is zero.
        /// </summary>
        public void ApplyLastForce()
        {
            _rb.AddForce(_lastForce);
        }

        private void Start()
        {
            _rb = GetComponent<Rigidbody>();

            if (_rb == null)
            {
                Destroy(this);
                return;
            }

            Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);
        }

        private void OnSwipeInteraction(SwipeInteractionEvent e)
        {
            e.Accept();

            var direction = e.Direction;

            // maxMagnitudeDelta 0 keeps the length, and the turn stops at straight up. A
            // horizontal swipe with 30 degrees leaves tilted 30 degrees upward.
            if (_launchAngle != 0)
                direction = Vector3.RotateTowards(direction, Vector3.up, Mathf.Deg2Rad * _launchAngle, 0);

            // This runs after the tilt and removes its vertical part. A unit horizontal swipe
            // tilted 60 degrees shrinks to length 0.5.
            if (_constrainY)
                direction.y = 0;

            if (_zeroVelocity)
                _rb.velocity = Vector3.zero;

            _lastForce = direction * _force;

            if (_applyForceAsImpulse)
                _rb.AddForce(_lastForce, ForceMode.Impulse);
            else
                _rb.AddForce(_lastForce);

            _rb.AddTorque(_torque);
            e.SwipeResultReaction = SwipeResultReaction.PushBackLight;
        }
    }
}
