/*
 * Holds the player on a perch each frame, either at a fixed anchor transform or at a point on a
 * spline whose parameter the horizontal stick moves. A perch request arriving on the player's
 * event node sets the target and forces the Perching state. A jump press clears the target and
 * launches the player upward with a recovery jump; with no target, ApplyMotor returns true at
 * once.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Motors.Player
{
    // The player's motor while perched: holds the player on its anchor (or the nearest point of its spline, moved
    // along by the stick) until jump, which leaves the perch with a recovery jump.
    public class PlayerPerchingMotor : Motor
    {
        public float SplineSpeed = 0.3f;
        public float RecoveryJumpSpeed = 8f;

        public Transform PerchAnchor { get; private set; }
        public Spline PerchSpline { get; private set; }

        private float _splineT;
        private float _stick;
        private bool _jump;

        private void Start()
        {
            var player = GetComponentInParent<PlayerController>();
            if (player != null)
            {
                // Requests are heard only if a PlayerController is found among the parents when
                // Start runs.
                player.Events.RegisterEventHandler<Platforms.PlayerPerchPoint.Request>(OnPerchRequest);
            }
        }

        private void OnPerchRequest(Platforms.PlayerPerchPoint.Request request)
        {
            var player = PlayerController.Instance;
            // A request made while already perching is ignored, so the current perch cannot be
            // swapped mid-perch.
            if (player == null || player.ControllerState == PlayerControllerState.Perching)
            {
                return;
            }
            Perch(request.TargetAnchor, request.TargetSpline);
            player.ForceStateAndJumpType(PlayerControllerState.Perching, PlayerJumpType.None);
        }

        public void Perch(Transform anchor, Spline spline)
        {
            PerchAnchor = anchor;
            PerchSpline = spline;
            // The parameter starts at the spline point nearest the player, so the player joins the
            // spline there.
            _splineT = spline != null ? spline.GetClosestPointParam(transform.position) : 0f;
        }

        public override void EvaluateInput()
        {
            var input = PlayerController.Instance != null ? PlayerController.Instance.Input : null;
            _stick = input != null ? input.RawInput.x : 0f;
            _jump = input != null && input.JumpDown;
        }

        public override bool ApplyMotor()
        {
            var player = PlayerController.Instance;
            // With no player or no perch target the motor reports itself finished.
            if (player == null || (PerchAnchor == null && PerchSpline == null))
            {
                return true;
            }
            if (_jump)
            {
                // Both targets are cleared before the jump so later calls take the early exit
                // above.
                PerchAnchor = null;
                PerchSpline = null;
                player.ForceJumpWithVelocity(Vector3.up * RecoveryJumpSpeed, PlayerJumpType.PerchRecovery);
                return true;
            }
            Vector3 target;
            // When both are set, the anchor takes precedence and the spline is ignored.
            if (PerchAnchor != null)
            {
                target = PerchAnchor.position;
            }
            else
            {
                // With SplineSpeed 0.3, a full stick and dt 0.5 the parameter moves by 0.15; the
                // clamp stops the player at the spline's ends.
                _splineT = Mathf.Clamp01(_splineT + _stick * SplineSpeed * Time.deltaTime);
                target = PerchSpline.GetPositionOnSpline(_splineT);
            }
            // Velocity is zeroed each frame and the player is placed directly on the target.
            player.Velocity = Vector3.zero;
            player.MovePosition(target, false);
            return false;
        }

        public override void OnMotorEnabled()
        {
        }

        public override void OnMotorDisabled()
        {
        }
    }
}
