/*
 * Listens for the local hit event and forwards a synthetic damage hit to every other child of the
 * enclosing row spawner.
 */
using Melbetix.Events;
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Minigames.ShootingGallery
{
    // If at least one target in a target row gets hit, send a hit to all other targets in the row
    public class ShootingGalleryTargetRowDestroyer : MonoBehaviour
    {
        private ShootingGalleryTargetRowSpawner _parentRowSpawner;

        private void Start()
        {
            _parentRowSpawner = GetComponentInParent<ShootingGalleryTargetRowSpawner>();
            this.RegisterEventHandler<ShootingGalleryTarget.LocalHitEvent>(OnTargetHitEvent, true);
        }

        private void OnTargetHitEvent(ShootingGalleryTarget.LocalHitEvent e)
        {
            // Forced hits name a row destroyer as their source. Their resulting local hits are
            // ignored here, or every sibling would pass the hit on again and hits would bounce
            // around the row.
            if (e.DamageEvent != null && e.DamageEvent.SourceComponent is ShootingGalleryTargetRowDestroyer)
            {
                return;
            }

            if (_parentRowSpawner != null)
            {
                var rowTransform = _parentRowSpawner.transform;
                for (var i = 0; i < rowTransform.childCount; i++)
                {
                    var child = rowTransform.GetChild(i);
                    // Only direct children of the row are compared with this transform, so the
                    // skip works only when this component sits on a direct child.
                    if (child != transform)
                    {
                        // Each sibling handles this like any other hit. Penalty siblings reject it
                        // because the source has no BallPhysics, and accepted hits score and
                        // respect the cooldown.
                        var forceHitEvent = new DamageInteractionEvent(this, DamageType.Default, 1, DeathType.Damage, default(Vector3), 0f, false, NPCElement.EnemyType.Unknown);
                        child.SendExplicitEvent(forceHitEvent);
                    }
                }
            }
        }
    }
}
