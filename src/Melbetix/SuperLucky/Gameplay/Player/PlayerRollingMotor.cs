/*
 * Moves the ball by hand each frame rather than through physics. EvaluateInput stores the
 * world-space input. ApplyMotor then steers horizontal velocity toward input times MaxSpeed, adds
 * gravity, and moves the transform by that velocity plus the conveyor's. Velocity is taken from
 * the player when the motor is enabled and handed back when it is disabled, so speed carries
 * across motor switches.
 */
using Melbetix.SuperLucky.Gameplay.Motors;
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Player
{
    // The player rolled up as a ball (marble levels): input accelerates the ball, a conveyor under it adds its
    // velocity, a grab locks it in place; bounces launch it.
    public class PlayerRollingMotor : Motor
    {
        public float Acceleration = 20f;
        public float MaxSpeed = 8f;

        // Set each frame by a conveyor belt the ball rolls on.
        public Vector3 CurrentConveyorVelocity { get; set; }

        private PlayerController _player;
        private Vector3 _velocity;
        private Vector3 _input;
        private bool _locked;

        private void Awake()
        {
            _player = GetComponent<PlayerController>();
        }

        public void LockBall(bool locked)
        {
            _locked = locked;
            // Both locking and unlocking drop all velocity, so a ball released from a grab starts
            // at rest.
            _velocity = Vector3.zero;
        }

        public void OnBounceInteraction(BounceInteractionEvent e)
        {
            // With OverrideHorizontalVelocity set, the force replaces the whole velocity, its
            // vertical part included. Otherwise the force is added.
            _velocity = e.OverrideHorizontalVelocity ? e.Force : _velocity + e.Force;
            e.Accept();
        }

        public override void EvaluateInput()
        {
            _input = _player != null && _player.Input != null ? _player.Input.WorldSpaceInput : Vector3.zero;
        }

        public override bool ApplyMotor()
        {
            if (_locked)
            {
                // While locked, the transform does not move at all, not even from gravity or a
                // conveyor.
                return false;
            }
            float dt = Time.deltaTime;
            // MoveTowards caps the speed change per frame at Acceleration times dt. At 60 fps that
            // is about 0.33 units/s per frame, so from rest with full input the ball reaches 8
            // units/s in 0.4 s.
            Vector3 xz = Vector3.MoveTowards(new Vector3(_velocity.x, 0f, _velocity.z), _input * MaxSpeed, Acceleration * dt);
            _velocity = new Vector3(xz.x, _velocity.y + UnityEngine.Physics.gravity.y * dt, xz.z);
            // Downward speed is zeroed while grounded, so gravity does not pile up while the ball
            // rolls on the floor.
            if (_player != null && _player.TouchingGround && _velocity.y < 0f)
            {
                _velocity.y = 0f;
            }
            transform.position += (_velocity + CurrentConveyorVelocity) * dt;
            // The conveyor velocity applies for one frame and is then reset. A belt has to set it
            // again every frame to keep pushing.
            CurrentConveyorVelocity = Vector3.zero;
            return false;
        }

        public override void OnMotorEnabled()
        {
            _velocity = _player != null ? _player.Velocity : Vector3.zero;
        }

        public override void OnMotorDisabled()
        {
            if (_player != null)
            {
                _player.Velocity = _velocity;
            }
        }
    }
}
