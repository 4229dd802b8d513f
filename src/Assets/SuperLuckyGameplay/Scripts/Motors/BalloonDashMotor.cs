/*
 * Drives a Rigidbody balloon flight: EvaluateInput reads jump and stick input and applies instant
 * upward and forward boosts, and ApplyMotor integrates gravity, drag, boost and a pull back onto
 * the spawn line, then eases rotation. OnMotorEnabled must run first, because it caches the body,
 * start position and rotations that both paths read. Lock makes the body kinematic, which stops
 * both ApplyMotor and boost evaluation. Speed limits, gravity and accelerations are scaled once in
 * Start by the object's x scale.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Motors
{
    public class BalloonDashMotor : Motor
    {
        [SerializeField]
        private UnityEngine.ParticleSystem _fireTrail;

        [SerializeField]
        private UnityEngine.ParticleSystem _fireBurst;

        [SerializeField]
        private UnityEngine.Animator _animator;

        [SerializeField]
        private float _gravity = -2f;
        [SerializeField]
        private float _forwardAcceleration = 2f;
        [SerializeField]
        private float _upwardsAccelerationOnButtonPress = 2.5f;
        [SerializeField]
        private bool _upwardsAccelerationIsInstant = true;
        [SerializeField]
        private float _translationalAirResistanceAcceleration = 4f;
        [SerializeField]
        private float _inputRotation = 15f;
        [SerializeField]
        private float _positionalCorrectionAcceleration = 6f;
        [SerializeField]
        private float _rotationalCorrectionSpeed = 45f;
        [SerializeField]
        private float _resistanceHorizontalSpeed = 3f;
        [SerializeField]
        private float _resistanceVerticalSpeed = 4f;
        [SerializeField]
        private float _maximumHorizontalSpeed = 6f;
        [SerializeField]
        private float _maximumFallSpeed = -6f;
        [SerializeField]
        private float _maximumRiseSpeed = 6f;

        [SerializeField]
        private float _jumpCooldown = 0.1f;

        [SerializeField]
        private string _descendingAnimBool = "Descend";
        [SerializeField]
        private string _ascendAnimTrigger = "Ascend";

        /// <summary>
        /// Vertical speed below this value in the last ApplyMotor step sets the descending animator
        /// bool.
        /// </summary>
        private float _descendingVelocityThreshold = -1f;

        /// <summary>
        /// Starts negative so that the first boost is not blocked by the cooldown.
        /// </summary>
        private float _lastJump = -1f;
        private Rigidbody _body = null;
        private Vector3 _startPosition;
        private Quaternion _desiredRotation;
        private Quaternion _initialRotation;

        private Vector2 _leftStick = new Vector2();
        private Vector3 _previousVelocity;
        private float _lastStick = 0f;
        private bool _boostPressed = false;
        private bool _disembarking = false;

        /// <summary>
        /// Example: with x scale 2, gravity becomes −4 and the horizontal cap 12. The drag
        /// thresholds, drag rate and correction rates are left unscaled.
        /// </summary>
        private void Start()
        {
            float scaledValue = transform.localScale.x;
            _gravity *= scaledValue;
            _forwardAcceleration *= scaledValue;
            _upwardsAccelerationOnButtonPress *= scaledValue;
            _maximumHorizontalSpeed *= scaledValue;
            _maximumFallSpeed *= scaledValue;
            _maximumRiseSpeed *= scaledValue;
        }

        public override void OnMotorEnabled()
        {
            _startPosition = transform.position;
            _desiredRotation = transform.rotation;
            _initialRotation = transform.rotation;
            _body = GetComponent<Rigidbody>();
            _body.isKinematic = false;
        }
        public override void OnMotorDisabled() { }

        public override bool ApplyMotor()
        {
            // Returns false without touching the body when it is missing or locked kinematic.
            if (_body == null || _body.isKinematic) return false;

            Vector3 velocity = _body.velocity;
            Vector3 horizontalVelocity = velocity;
            horizontalVelocity.y = 0;

            // Apply a horizontal positional correction, to return player to initial spawn position
            Vector3 localPlayerPosition = Quaternion.Inverse(_desiredRotation) * transform.position;
            // Takes the position in the frame of _desiredRotation and replaces only its local x
            // with the spawn point's local x. The correction therefore pulls only across that axis
            // and leaves local forward and vertical motion free.
            localPlayerPosition.x = (Quaternion.Inverse(_desiredRotation) * _startPosition).x;
            Vector3 directionalCorrectedPos = _desiredRotation * localPlayerPosition;
            // Acts like a spring: being 0.5 units off the line adds 0.5 × 6 = 3 units/s of
            // horizontal speed per second.
            Vector3 horizontalPositionalCorrection = (directionalCorrectedPos - transform.position) * _positionalCorrectionAcceleration;
            horizontalVelocity += horizontalPositionalCorrection * Time.deltaTime;

            // Apply air resistance
            if (horizontalVelocity.sqrMagnitude > (_resistanceHorizontalSpeed * _resistanceHorizontalSpeed))
            {
                Vector3 damping = horizontalVelocity.normalized * _resistanceHorizontalSpeed;
                if (_disembarking)
                {
                    // While disembarking, the drag target has no world-x part, so x speed is
                    // driven toward zero.
                    damping.x = 0;
                }
                horizontalVelocity = Vector3.MoveTowards(horizontalVelocity, damping, _translationalAirResistanceAcceleration * Time.deltaTime);
            }

            // Apply gravity
            float verticalVelocity = velocity.y;
            verticalVelocity += _gravity * Time.deltaTime;

            // Apply upwards acceleration on boost
            bool fireTrailOn = false;
            // In continuous mode, holding boost adds acceleration every step and lights the trail.
            // In instant mode the trail emission is switched off here each step, and the boost
            // comes from EvaluateBoost instead.
            if (!_upwardsAccelerationIsInstant)
            {
                if (_boostPressed)
                {
                    fireTrailOn = true;
                    verticalVelocity += _upwardsAccelerationOnButtonPress * Time.deltaTime;
                }
            }
            if (_fireTrail != null)
            {
                var fireEmission = _fireTrail.emission;
                fireEmission.enabled = fireTrailOn;
            }

            // Same soft limit as the horizontal drag: vertical speed beyond
            // ±_resistanceVerticalSpeed is eased back toward that value.
            if (Mathf.Abs(verticalVelocity) > _resistanceVerticalSpeed)
            {
                float dampingY = Mathf.Sign(verticalVelocity) * _resistanceVerticalSpeed;
                verticalVelocity = Mathf.MoveTowards(verticalVelocity, dampingY, _translationalAirResistanceAcceleration * Time.deltaTime);
            }

            velocity = horizontalVelocity;
            velocity.y = verticalVelocity;

            velocity = GetClampedVelocity(velocity);
            // The clamped velocity is also kept in _previousVelocity, which EvaluateBoost uses to
            // drive the descending animation.
            _body.velocity = _previousVelocity = velocity;

            // Compute target rotation
            Quaternion targetFacing;

            if (_disembarking)
            {
                targetFacing = _initialRotation;
            }
            else
            {
                targetFacing = _desiredRotation;
                // Tilts the facing about its own local x axis by up to ±_inputRotation degrees in
                // proportion to the stick's x value.
                targetFacing *= Quaternion.AngleAxis(_leftStick.x * _inputRotation, Vector3.right);
            }

            if (Mathf.Abs(_leftStick.x) > 0.1f)
            {
                _lastStick = _leftStick.x;
            }

            // Turns at most _rotationalCorrectionSpeed degrees per second toward the target
            // instead of snapping.
            _body.MoveRotation(Quaternion.RotateTowards(_body.rotation, targetFacing, _rotationalCorrectionSpeed * Time.deltaTime));

            return false;
        }

        public void Lock()
        {
            _body.isKinematic = true;
        }

        /// <summary>
        /// Input is ignored while disembarking, so boost state and stick keep their last values.
        /// </summary>
        public override void EvaluateInput()
        {
            if (!_disembarking)
            {
                _boostPressed = PlayerController.Instance.Input.JumpDown;
                _leftStick = PlayerController.Instance.Input.WorldSpaceInput;

                EvaluateBoost();
            }
        }

        private void EvaluateBoost()
        {
            if (_body == null || _body.isKinematic) return;

            Vector3 velocity = _body.velocity;

            // Forward push runs along the desired facing's forward axis and is scaled by the
            // stick's x value, so stick left or right moves the balloon forward or back.
            Vector3 forwardMotion = _desiredRotation * Vector3.forward * _leftStick.x;

            // A boost needs instant mode, the button, and at least _jumpCooldown seconds since the
            // last boost. It adds a fixed upward kick plus forward push, both limited by
            // GetClampedVelocity.
            if (_upwardsAccelerationIsInstant && _boostPressed && Time.time > _lastJump + _jumpCooldown)
            {
                _lastJump = Time.time;
                velocity += Vector3.up * _upwardsAccelerationOnButtonPress;

                velocity += forwardMotion * _forwardAcceleration;

                _body.velocity = GetClampedVelocity(velocity);

                if (_animator != null)
                {
                    _animator.SetTrigger(_ascendAnimTrigger);
                }
                if (_fireBurst != null)
                {
                    _fireBurst.Play();
                }
            }
            else
            {
                // Without a boost, the stick still nudges velocity by one tenth of the forward
                // motion each evaluation.
                velocity += forwardMotion * 0.1f;
                _body.velocity = GetClampedVelocity(velocity);
            }

            if (_animator != null)
            {
                _animator.SetBool(_descendingAnimBool, _previousVelocity.y < _descendingVelocityThreshold);
            }
        }

        /// <summary>
        /// Clamps horizontal and vertical speed separately. Example with unscaled limits: (8, 9, 6)
        /// has horizontal length 10, so it becomes (4.8, 6, 3.6).
        /// </summary>
        private Vector3 GetClampedVelocity(Vector3 velocity)
        {
            Vector3 clampedHorizontalVel = velocity;
            clampedHorizontalVel.y = 0;
            clampedHorizontalVel = Vector3.ClampMagnitude(clampedHorizontalVel, _maximumHorizontalSpeed);

            float clampedVerticalVelocity = velocity.y;
            clampedVerticalVelocity = Mathf.Clamp(clampedVerticalVelocity, _maximumFallSpeed, _maximumRiseSpeed);

            clampedHorizontalVel.y = clampedVerticalVelocity;
            return clampedHorizontalVel;
        }
    }
}
