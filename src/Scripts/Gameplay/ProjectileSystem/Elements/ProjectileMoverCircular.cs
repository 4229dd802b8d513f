/*
 * Moves an object in a circle around the centre of FollowSphere at the sphere's radius. Initialize
 * picks the rotation axis, places the object straight above the centre, turns it by the starting
 * angle, and can advance it by a time offset. FixedUpdate runs Initialize lazily on its first
 * step, then rotates the object a further step every physics tick.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.ProjectileSystem {
    public class ProjectileMoverCircular : MonoBehaviour {
        public enum RotationAxis {
            WorldUp,
            WorldRight,
            WorldForward,
            LocalUp,
            LocalRight,
            LocalForward,
        }

        public SphereCollider FollowSphere;
        
        /// <summary>
        /// RotateAround takes degrees, so in practice Speed is degrees per second.
        /// </summary>
        [Tooltip("Defines how fast this object should traverse the circumference of the circle in units per second")]
        public float Speed = 1f;

        [Tooltip("Defines position on the circle in degress (0-360)")]
        public float PositionOnCircle;

        public RotationAxis RotateAroundAxis;

        Vector3 _rotateAround;
        bool _initialized;

        private void OnValidate() {
            PositionOnCircle = Mathf.Clamp(PositionOnCircle, 0f, 360f);
        }

        public void Initialize(float deltaTimeOffset = 0f) {
            switch (RotateAroundAxis) {
                case RotationAxis.WorldUp:
                    _rotateAround = Vector3.up;
                    break;
                case RotationAxis.WorldRight:
                    _rotateAround = Vector3.right;
                    break;
                case RotationAxis.WorldForward:
                    _rotateAround = Vector3.forward;
                    break;
                // Local axes are read once here and are not updated if the transform turns later.
                case RotationAxis.LocalUp:
                    _rotateAround = transform.up;
                    break;
                case RotationAxis.LocalRight:
                    _rotateAround = transform.right;
                    break;
                case RotationAxis.LocalForward:
                    _rotateAround = transform.forward;
                    break;
                default:
                    break;
            }

            // set the transform to the top of the follow sphere according to rotation angle
            transform.position = (FollowSphere.transform.position + Vector3.up * FollowSphere.radius);
            transform.RotateAround(FollowSphere.transform.position, _rotateAround, PositionOnCircle);

            if (deltaTimeOffset > 0) {
                // Advances the object as if deltaTimeOffset seconds had passed; for example, Speed
                // 90 with an offset of 0.5 adds 45 degrees.
                transform.RotateAround(FollowSphere.transform.position, _rotateAround, Speed * deltaTimeOffset);
            }

            _initialized = true;
        }

        void FixedUpdate() {
            // Without a sphere, the object neither initializes nor moves.
            if (FollowSphere == null) {
                return;
            }

            if (!_initialized) {
                Initialize();
            }

            // Inside FixedUpdate, Time.deltaTime returns the fixed timestep.
            transform.RotateAround(FollowSphere.transform.position, _rotateAround, this.Speed * Time.deltaTime);

        }
    }

}
