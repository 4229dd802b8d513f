/*
 * Bounces rigidbodies that touch this object, if their layer is in _bounceLayerMask. Solid
 * collisions pass the contact point and normal to the virtual HandleCollision. Triggers pass the
 * body's position and this object's forward to HandleTrigger. Both defaults end in DoApplyForce.
 * It resets the body's velocity, then launches it toward _targetLocation or pushes it along a
 * fixed or reflected direction. Each bounce then plays the action trigger, schedules the reset
 * trigger, posts the bounce sound and plays the particles. Subclasses can override Initialize and
 * the two handlers.
 */
using System;
using Melbetix.SuperLucky.Gameplay.Obstacles;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Physics;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Physics
{
    public class ApplyForceOnCollision : MonoBehaviour
    {
        [SerializeField] 
        private float _force;

        [SerializeField] 
        [Tooltip("If assigned will ignore Force and Reflect and will instead apply the necessary force to reach TargetLocation")]
        private Transform _targetLocation;

        [SerializeField]
        private LayerMask _bounceLayerMask;

        [SerializeField] 
        private bool _reflect = true;

        [SerializeField]
        [Tooltip("Particle that is emitted when object bounces on this.")]
        private ParticleSystem _particleSystem;

        private Animator _animator;

        [SerializeField] 
        private string _actionAnimationTrigger = "Action";

        [SerializeField] 
        private string _resetAnimationTrigger = "Reset";

        [SerializeField] 
        private float _resetDelay = 1.0f;

        [SerializeField] 
        private string _bounceSound = "BounceBlock";

        private void Start()
        {
            Initialize();
        }

        /// <summary>
        /// Finds the Animator anywhere under this object, not only on it. The animation calls do
        /// nothing while it is null.
        /// </summary>
        protected virtual void Initialize()
        {
            _animator = HelperFunctions.FindComponentInChildren<Animator>(this);
        }

        protected virtual void HandleCollision(Rigidbody body, Vector3 point, Vector3 normal)
        {
            DoApplyForce(body, point, normal);
        }

        protected virtual void HandleTrigger(Rigidbody body)
        {
            DoApplyForce(body, body.transform.position, transform.forward);
        }

        /// <summary>
        /// Velocity is zeroed first, so the bounce result does not depend on incoming speed.
        /// </summary>
        protected void DoApplyForce(Rigidbody body, Vector3 point, Vector3 normal)
        {
            var mass = body.mass;
            body.velocity = Vector3.zero;

            if (_targetLocation != null)
            {
                var start = body.transform.position;
                // Gravity's y is negated so a positive magnitude is passed, for example 9.81 with
                // Unity's default gravity.
                var velocity = Ballistics.CalculateLaunchVelocity(start, _targetLocation.position, -UnityEngine.Physics.gravity.y, 0f, 1000f, true);

                // VelocityChange ignores mass, so light and heavy bodies get the same launch
                // velocity.
                body.AddForce(velocity, ForceMode.VelocityChange);
            }
            else
            {
                var direction = transform.forward;

                if (_reflect)
                {
                    // Points from the body toward this object and is mirrored about the contact
                    // normal. For triggers the normal is this object's forward.
                    var from = (transform.position - body.transform.position).normalized;
                    direction = Vector3.Reflect(from, normal);
                }

                // Multiplying by mass makes the velocity change equal _force for any body. For
                // example, _force 10 and mass 2 give an impulse of 20 and a change of 10.
                body.AddForce(direction * _force * mass, ForceMode.Impulse);   
            }
            TriggerAnimationCycle();
        }

        private void OnCollisionEnter(Collision other)
        {
            if (other.rigidbody == null)
                return;

            // Shift binds tighter than &, so this tests the bit for the other object's layer.
            // Layer 8 checks bit 256 of the mask.
            if ((_bounceLayerMask.value & 1 << other.gameObject.layer) == 0)
                return;

            // Only the first contact is used, even when the collision reports several.
            HandleCollision(other.rigidbody, other.contacts[0].point, other.contacts[0].normal);
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.attachedRigidbody == null)
                return;

            if ((_bounceLayerMask.value & 1 << other.gameObject.layer) == 0)
                return;

            HandleTrigger(other.attachedRigidbody);
        }

        private void TriggerAnimationAction()
        {
            if (_animator == null)
                return;

            if (string.IsNullOrEmpty(_actionAnimationTrigger))
                return;

            _animator.SetTrigger(_actionAnimationTrigger);
        }

        private void TriggerAnimationReset()
        {
            if (_animator == null)
                return;

            if (string.IsNullOrEmpty(_resetAnimationTrigger))
                return;

            _animator.SetTrigger(_resetAnimationTrigger);
        }

        private void TriggerAnimationCycle()
        {
            TriggerAnimationAction();
            // The reset runs _resetDelay seconds later, so two quick bounces each schedule their
            // own reset.
            HelperFunctions.DelayAction(this, TriggerAnimationReset, _resetDelay);
            MelbetixAudio.PostEventAttached(_bounceSound, transform, null);

            if (_particleSystem != null)
                _particleSystem.Play();
        }
    }
}
