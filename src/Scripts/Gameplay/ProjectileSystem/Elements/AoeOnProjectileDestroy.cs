/*
 * When the projectile sticks in the world, this places a range indicator scaled to the damage
 * radius at the projectile's position. When the component is destroyed, it plays an optional
 * destroy effect and removes the indicator. It then damages every non-trigger collider on the hit
 * layers inside the radius through the entity manager resolved from the type registry.
 */
using Melbetix.Events;
using Melbetix.SuperLucky.Interactions;
using Melbetix.Unity.ProjectileSystem;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.ProjectileSystem {
    using Physics = UnityEngine.Physics;
    public class AoeOnProjectileDestroy : MonoBehaviour {
        [SerializeField] private float _range;
        [SerializeField] private string _destroyEffect;
        [SerializeField] private string _damageEffect;
        [SerializeField] private int _damageAmount = 1;
        [SerializeField] private LayerMask _hitLayerMask;
        [SerializeField] private GameObject _visualRangeIndicatorPrefab;
        
        GameObject _visualRangeIndicator;

        void Start() {
            this.RegisterEventHandler<Projectile.ProjectileStuckInWorldEvent>(OnProjectileStuckInWorldEvent);
        }

        void OnProjectileStuckInWorldEvent(Projectile.ProjectileStuckInWorldEvent e) {
            _visualRangeIndicator = _visualRangeIndicatorPrefab = Instantiate<GameObject>(_visualRangeIndicatorPrefab);

            _visualRangeIndicator.transform.position = this.transform.position;
            // The indicator's x and y scale is the diameter, so a _range of 3 gives a 6 by 6
            // indicator; z stays 1.
            _visualRangeIndicator.transform.localScale = new Vector3(_range*2, _range*2, 1f);
        }

        void OnDestroy() {
            // The destroy effect needs both a positive range and an effect name.
            if (_range > 0 && !string.IsNullOrEmpty(_destroyEffect)) {
                EffectUtil.PlayEffectAt(this, _destroyEffect, transform.position);    
            }
            if (_visualRangeIndicator != null) {
                Destroy(_visualRangeIndicator);
            }

            // A range of zero or less skips the damage pass entirely, so nothing is hit.
            if (_range > 0) {
                Collider[] cols = Physics.OverlapSphere(transform.position, _range, _hitLayerMask);

                for (int i=0; i< cols.Length; i++) {
                    Collider col = cols[i];

                    // Trigger colliders and colliders on this same GameObject are skipped, so the
                    // projectile never damages itself.
                    if (col != null && !col.isTrigger && gameObject != col.gameObject) {
                        var ent = Melbetix.Unity.Config.TypeRegistry.Resolve<Melbetix.Unity.Entities.IEntityManager>();
                        // The damage direction is the unit vector from the struck collider toward
                        // the blast centre.
                        ent.TryDealDamage(this, col.gameObject, _damageAmount, _damageEffect, col.transform.position, (transform.position - col.transform.position).normalized, DamageType.Default);
                    }
                }
            }
        }
    }
}
