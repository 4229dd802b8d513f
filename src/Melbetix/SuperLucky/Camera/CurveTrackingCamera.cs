/*
 * Each motor update computes a goal: the target's position plus TargetOffset, with its height
 * clamped to MinY..MaxY. It records the goal in the base's target fields, moves the camera toward
 * it, then looks at the player itself rather than the goal. Settings are resolved in this order:
 * explicit, then DefaultVrSettings, then a default instance created once. Warp snaps to the
 * offset, clears velocity, and then runs the base warp.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Melbetix.SuperLucky.Camera
{
    // The VR camera motor: keeps the tracked player at the active settings' target offset, thrusting toward it
    // (capped at the settings' max velocity) or easing at the target speed, and looking at the player.
    public class CurveTrackingCamera : CameraMotor
    {
        // The world scale of the VR rig: things sized to the camera scale with it.
        public float CameraScale = 1f;
        /// <summary>
        /// Set through the VrCameraActiveSettings setter. Null falls back to the defaults.
        /// </summary>
        private VrCameraSettings _explicitSettings;
        private VrCameraSettings _fallbackSettings;

        public VrCameraSettings VrCameraActiveSettings
        {
            get
            {
                if (_explicitSettings != null)
                {
                    return _explicitSettings;
                }
                if (DefaultVrSettings != null)
                {
                    return DefaultVrSettings;
                }
                if (_fallbackSettings == null)
                {
                    _fallbackSettings = ScriptableObject.CreateInstance<VrCameraSettings>();
                }
                return _fallbackSettings;
            }
            set { _explicitSettings = value; }
        }

        private PlayerController Target
        {
            // The tracked player if one is set, else the global player instance.
            get { return Tracking != null ? Tracking : PlayerController.Instance; }
        }

        public override void DoMotorUpdate()
        {
            var target = Target;
            if (target == null)
            {
                return;
            }
            var settings = VrCameraActiveSettings;
            Vector3 goal = target.transform.position + settings.TargetOffset;
            goal.y = Mathf.Clamp(goal.y, settings.MinY, settings.MaxY);
            _targetPosition = goal;
            Vector3 toGoal = goal - transform.position;
            float dt = Time.deltaTime;
            if (settings.UseThrustMotor)
            {
                // Velocity grows by toGoal*Thrust per second. For example, Thrust 2, a gap of 5
                // and dt 0.02 add 0.2 units/s this frame, with the total capped at MaxVelocity.
                Velocity = Vector3.ClampMagnitude(Velocity + toGoal * settings.Thrust * dt, settings.MaxVelocity);
                // The step is capped at the remaining gap, so the camera never passes the goal
                // within a frame.
                transform.position += Vector3.ClampMagnitude(Velocity * dt, toGoal.magnitude);
            }
            else
            {
                // The lerp fraction is TargetSpeed*dt, capped at 1. For example, 5 × 0.02 closes
                // 10% of the gap each frame.
                transform.position = Vector3.Lerp(transform.position, goal, Mathf.Clamp01(settings.TargetSpeed * dt));
            }
            transform.rotation = Quaternion.LookRotation(target.transform.position - transform.position);
            _lastTargetPosition = goal;
        }

        public override void Warp(bool recalculatePosition = true, bool ignoreGrounded = true)
        {
            var target = Target;
            if (target != null && recalculatePosition)
            {
                // Unlike the motor update, this snap applies the offset without the MinY/MaxY
                // clamp.
                transform.position = target.transform.position + VrCameraActiveSettings.TargetOffset;
                transform.rotation = Quaternion.LookRotation(target.transform.position - transform.position);
                Velocity = Vector3.zero;
            }
            base.Warp(recalculatePosition, ignoreGrounded);
        }
    }
}
