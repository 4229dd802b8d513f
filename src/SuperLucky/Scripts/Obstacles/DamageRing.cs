/*
 * Damages the player every frame that they overlap a ring-shaped band, using a geometric test in
 * the ring's local space instead of physics contacts. Update first checks the player's local
 * height against a vertical slab. It then checks their horizontal distance from the ring's axis
 * against an annulus whose width comes from the player collider radius plus _edgeRadius. On a hit,
 * DamagePlayer plays the optional effect at the player and sends a damage event. OnDrawGizmos
 * draws the slab's top and bottom circles and the world-space edge circles.
 */
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Obstacles
{
    public class DamageRing : MonoBehaviour
    {
        /// <summary>
        /// Local y where the damaging band starts; the band reaches _ringHeight above it.
        /// </summary>
        [SerializeField]
        private float _ringOffset;

        [SerializeField]
        private float _ringLocalRadius = 1.0f;

        [SerializeField]
        private float _edgeRadius = 0.5f;

        [SerializeField]
        private float _ringHeight = 1.0f;

        [SerializeField]
        private EffectData _damageEffect;

        private void DamagePlayer()
        {
            if (_damageEffect != null)
            {
                _damageEffect.DoEffects(PlayerController.Instance.transform.position);
            }

            PlayerController.Instance.Events.SendEvent(new DamageInteractionEvent(this));
        }

        private void Update()
        {
            PlayerController playerController = PlayerController.Instance;

            // Apart from these checks nothing limits repeats, so a damage event goes out on every
            // frame the player overlaps.
            if (playerController == null || playerController.IsDead || playerController.Health.Invulnerable)
            {
                return;
            }

            Vector3 playerLocalPosition = transform.InverseTransformPoint(playerController.transform.position);

            float playerHeight = playerController.Collider.height;

            // The lower bound is lowered by the collider height, so the player's position may sit
            // up to one collider height below the band and still count.
            if (playerLocalPosition.y < _ringOffset - playerHeight || playerLocalPosition.y > _ringOffset + _ringHeight)
            {
                return;
            }

            //Account for the scale of the ring when comparing distance
            float scaledEdgeRadius = (playerController.Collider.radius + _edgeRadius) / transform.lossyScale.x;

            // Example: ring radius 1, collider radius 0.5, _edgeRadius 0.5 and lossyScale.x 2 give
            // a scaled edge of 0.5, so hits fall between 0.5 and 1.5 local units. The clamp at
            // zero turns the annulus into a full disc when the edge is wider than the ring.
            float minEdgeRadius = Mathf.Max(0f, _ringLocalRadius - scaledEdgeRadius);
            float maxEdgeRadius = _ringLocalRadius + scaledEdgeRadius;

            // Zeroing y makes the distance purely horizontal, measured from the ring's local
            // vertical axis.
            playerLocalPosition.y = 0;

            float sqrDistToCenter = playerLocalPosition.sqrMagnitude;

            // Squared distances are compared, so no square root is needed.
            if (sqrDistToCenter < minEdgeRadius * minEdgeRadius || sqrDistToCenter > maxEdgeRadius * maxEdgeRadius)
            {
                return;
            }

            DamagePlayer();
        }

        private void OnDrawGizmos()
        {
            Gizmos.matrix = this.transform.localToWorldMatrix;

            Gizmos.color = Color.red;

            Vector3 ringTopY = Vector3.up * _ringOffset;

            HelperFunctions.DrawGizmoWireCircle(ringTopY, _ringLocalRadius);
            HelperFunctions.DrawGizmoWireCircle(Vector3.up * (_ringOffset + _ringHeight), _ringLocalRadius);

            //Draw circles on our edge radii
            Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
            Gizmos.color = Color.yellow;

            // The gizmo matrix here has no scale, so the ring radius is scaled by hand while
            // _edgeRadius is drawn in world units.
            float scaledRingRadius = transform.lossyScale.x * _ringLocalRadius;

            HelperFunctions.DrawGizmoWireCircle(ringTopY, scaledRingRadius - _edgeRadius);
            HelperFunctions.DrawGizmoWireCircle(ringTopY, scaledRingRadius + _edgeRadius);
        }
    }
}
