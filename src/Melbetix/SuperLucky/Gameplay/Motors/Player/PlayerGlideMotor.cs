/*
 * Sets the player's velocity each frame while gliding: vertical speed eases toward a slow fall, or
 * toward MaxRiseSpeed while the rising flag is set, and horizontal speed eases toward the stick
 * direction times HorizontalSpeed. EvaluateInput reads the stick and the held jump button, and
 * ApplyMotor moves the player and returns true once gliding should end. The rising flag is set
 * from outside through the two setter methods and is cleared whenever the motor is enabled or
 * disabled.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Motors.Player
{
    // The player's motor while gliding: falls slowly while jump is held, steers with the stick; an air gust
    // (AirGust) switches it to rising until the player leaves the gust. Ends on the ground or when jump is let go.
    public class PlayerGlideMotor : Motor
    {
        public float GlideFallSpeed = 2f;
        public float DownwardsAcceleration = 10f;
        public float UpwardsAcceleration = 15f;
        public float MaxRiseSpeed = 6f;
        public float HorizontalSpeed = 6f;
        public float HorizontalAcceleration = 10f;

        private Vector3 _input;
        private bool _holding;
        private bool _rising;

        public bool IsRising { get { return _rising; } }

        public void SetUpwardsGlideAcceleration()
        {
            _rising = true;
        }

        public void SetDownwardsGlideAcceleration()
        {
            _rising = false;
        }

        public override void EvaluateInput()
        {
            var player = PlayerController.Instance;
            var input = player != null ? player.Input : null;
            _input = input != null ? input.WorldSpaceInput : Vector3.zero;
            _holding = input != null && input.JumpPressed;
        }

        public override bool ApplyMotor()
        {
            var player = PlayerController.Instance;
            if (player == null)
            {
                // With no player there is nothing to move, so the motor reports itself finished.
                return true;
            }
            float dt = Time.deltaTime;
            Vector3 v = player.Velocity;
            float targetY = _rising ? MaxRiseSpeed : -GlideFallSpeed;
            // Vertical speed changes by at most acceleration × dt: falling at -8 with target -2,
            // acceleration 10 and dt 0.1 gives -7, so a fast fall is slowed gradually.
            v.y = Mathf.MoveTowards(v.y, targetY, (_rising ? UpwardsAcceleration : DownwardsAcceleration) * dt);
            // The cap applies to the length of the horizontal change, so turning and speeding up
            // share one acceleration budget.
            Vector3 xz = Vector3.MoveTowards(new Vector3(v.x, 0f, v.z), _input * HorizontalSpeed, HorizontalAcceleration * dt);
            player.Velocity = new Vector3(xz.x, v.y, xz.z);
            player.MovePosition(player.Position + player.Velocity * dt, false);
            // While rising the glide never ends; otherwise it ends when jump is released or the
            // player touches ground.
            return !_rising && (!_holding || player.TouchingGround);
        }

        public override void OnMotorEnabled()
        {
            _rising = false;
        }

        public override void OnMotorDisabled()
        {
            _rising = false;
        }
    }
}
