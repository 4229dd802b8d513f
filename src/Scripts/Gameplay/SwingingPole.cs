/*
 * A climbable pole that swings like a pendulum around its own transform, which acts as the pivot.
 * Each physics step, the horizontal offset of EndAnchor from the pivot adds a restoring angular
 * velocity. A climbing player's input adds more, weakened the farther the player is horizontally
 * from the pivot. The angular velocity, in degrees per second, is then clamped, damped and applied
 * as a rotation. LateUpdate pins the player's ground contact one pole length below the pivot, and
 * GetJumpVelocity estimates the tip's speed for jumps off the pole.
 */
using UnityEngine;
using Melbetix.SuperLucky.Gameplay.Player;

namespace Melbetix.SuperLucky.Gameplay {
    public class SwingingPole : ClimbingPole {
        /// <summary>
        /// Distance from pivot to EndAnchor, measured once in Start; it stays zero when there is no
        /// EndAnchor.
        /// </summary>
        float _poleLength;
        Vector3 _angularVelocity;

        public float GravityPerUnitOfOffset = 5f;
        public float PlayerAngularAcceleration = 10f;
        public float MaximumAngularSpeed = 360f;
        public float DragLerp = 0.1f;
        public float NoPlayerDragLerp = 0.5f;

        public override bool DoesOverrideGroundPosition {
            get { return true; }
        }

        // Use this for initialization
        void Start() {
            if (EndAnchor != null) {
                _poleLength = (EndAnchor.position - transform.position).magnitude;
            }
        }

        public override bool GetJumpVelocity(out Vector3 velocity) {
            if (_angularVelocity.sqrMagnitude > 0 && EndAnchor != null) {
                Vector3 last = EndAnchor.position;
                // The tip's offset expressed in the pole's own rotated frame.
                Vector3 local = Quaternion.Inverse(transform.rotation) * (EndAnchor.position - transform.position);
                // Projects the rotation 0.1 seconds ahead; multiplying by 10 below turns that
                // displacement into a per-second velocity, so a 0.3 unit move gives a speed of 3.
                Quaternion deltaRot = transform.rotation * Quaternion.Euler(_angularVelocity * 0.1f);
                Vector3 next = transform.position + deltaRot * local;

                velocity = (next - last) * 10f;
            } else {
                velocity = Vector3.zero;
            }
            // Always returns true; the velocity is zero when the pole is still.
            return true;
        }

        void FixedUpdate() {
            if (EndAnchor == null) {
                return;
            }

            Vector3 local = EndAnchor.position - transform.position;

            // Acts as gravity: the farther the tip sits sideways on x or z, the faster the angular
            // velocity changes.
            _angularVelocity.x += local.z * GravityPerUnitOfOffset * Time.deltaTime;
            _angularVelocity.z -= local.x * GravityPerUnitOfOffset * Time.deltaTime;

            // if player is on the pole, swing pole based on player input
            PlayerController playerController = PlayerController.Instance;
            if (playerController != null && playerController.ActivePole == this && playerController.ControllerState == PlayerControllerState.Climbing) {
                Vector3 deltaAngVelocity = Vector3.zero;
                var worldSpaceInput = playerController.Input.WorldSpaceInput;
                Vector3 playerInputForce = worldSpaceInput * this.PlayerAngularAcceleration * Time.deltaTime;
                Vector3 dif = playerController.transform.position - transform.position;
                dif.y = 0;
                // Input fades linearly with the player's horizontal distance from the pivot. With
                // a length of 4 and the player 1 unit out, 75 percent of the input remains; Lerp
                // clamps, so at or beyond the pole length no input remains.
                playerInputForce = Vector3.Lerp(playerInputForce, Vector3.zero, dif.magnitude / _poleLength);

                // Forward input spins the pole about x and sideways input about z, using the same
                // axis mapping as the gravity term.
                deltaAngVelocity.x -= playerInputForce.z;
                deltaAngVelocity.z += playerInputForce.x;

                _angularVelocity += deltaAngVelocity;
            }

            _angularVelocity = Vector3.ClampMagnitude(_angularVelocity, MaximumAngularSpeed);
            // Heavier damping applies whenever the player is absent or on a different pole,
            // whatever the climbing state.
            _angularVelocity = Vector3.Lerp(_angularVelocity, Vector3.zero, (playerController == null || playerController.ActivePole != this ? NoPlayerDragLerp : DragLerp) * Time.deltaTime);

            transform.rotation *= Quaternion.Euler(_angularVelocity * Time.deltaTime);
        }

        void LateUpdate() {
            PlayerController playerController = PlayerController.Instance;
            if (playerController != null && playerController.ActivePole == this && playerController.ControllerState == PlayerControllerState.Climbing) {
                // This runs in LateUpdate, after FixedUpdate has moved the pole. The contact point
                // is straight below the pivot by the pole length, not at the rotated tip.
                playerController.OverrideLastGroundContactPosition(transform.position + Vector3.down * _poleLength);
            }
        }
    }
}
