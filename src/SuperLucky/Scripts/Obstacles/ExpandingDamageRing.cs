/*
 * Grows a horizontal damage ring outward from where the object stood in Start. It spawns a circle
 * of effect prefabs each time the ring's outer edge advances by _effectRepeatDistance. It damages
 * the player while they stand inside the ring's band and height slab, at most once per
 * _damageCooldown seconds. Once the radius reaches its maximum the ring stops growing. It lingers
 * _maxDyingTime seconds, still able to damage, then destroys itself. Position and forward are
 * fixed in Start, so moving the object afterward does not move the ring.
 */
using Melbetix.Events;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;
using Melbetix.Unity.Storage;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Obstacles
{
    public class ExpandingDamageRing : MonoBehaviour
    {
        [Header("Effects")]
        [SerializeField]
        private string _ringEffectPrefab;
        /// <summary>
        /// Resolved in Start from the _ringEffectPrefab string and cloned around the ring edge.
        /// </summary>
        private GameObject _ringEffect;

        [Tooltip("(In Editor Window) Draws extra rings to show the full extent of the damage ring")]
        [SerializeField]
        private bool _drawHeightRings;

        [Header("General")]
        [SerializeField]
        private float _damageRingWidth = 0.5f;

        [SerializeField]
        private float _damageRingHeight = 0.5f;

        [SerializeField]
        private float _expandingRadiusSpeed = 2f;

        [SerializeField]
        private float _maxExpandingRadius = 20f;

        [Tooltip("How close the effects are spaced around the ring")]
        [SerializeField]
        private float _effectSpacingAroundRing = 1f; //Lower value = more effects

        [Tooltip("How much the ring radius expands before playing the effect again")]
        [SerializeField]
        private float _effectRepeatDistance = 2f;

        private float _maxDyingTime = 0.5f;
        /// <summary>
        /// Starting far below zero lets the first expanding frame spawn effects immediately.
        /// </summary>
        private float _lastEffectSpawnRadius = -10f;
        private float _damageCooldown = 0.5f;
        /// <summary>
        /// Starting in the past lets the player be damaged on the very first frame.
        /// </summary>
        private float _lastTimeDamage = -10f;

        private Vector3 _spawnPosition;
        private Vector3 _forward;
        private float _expandingRadius;
        /// <summary>
        /// Outer and inner edges of the damage band; the inner edge is clamped at 0 while the ring
        /// is still narrower than its width.
        /// </summary>
        private float _expandingRadiusMax;
        private float _expandingRadiusMin;
        
        private bool _isDying;
        private float _dyingTime;
        
        void Start()
        {
            _spawnPosition = transform.position;
            _forward = transform.forward;
            
            _ringEffect = ResourceLoader.Load(_ringEffectPrefab) as GameObject;       
        }

        void Update()
        {
            if (_isDying)
            {
                _dyingTime += Time.deltaTime;

                if (_dyingTime >= _maxDyingTime)
                {
                    Destroy(gameObject);
                }
                    
            }
            else
            {
                // With speed 2, after 1.5 seconds the radius is 3, and width 0.5 gives a band from
                // 2.75 to 3.25.
                _expandingRadius += _expandingRadiusSpeed * Time.deltaTime;
                _expandingRadiusMax = _expandingRadius + _damageRingWidth * 0.5f;
                _expandingRadiusMin = Mathf.Max(0, _expandingRadius - _damageRingWidth * 0.5f);

                // Growth stops from the next frame on; the final radius can overshoot the maximum
                // by one frame's step.
                if (_expandingRadius >= _maxExpandingRadius)
                {
                    _isDying = true;
                }
            }

            // Skips frames with no radius, which would make the ring perimeter zero and the angle
            // step below divide by zero.
            if (_expandingRadius <= 0)
            {
                return;
            }

            if (_expandingRadiusMax >= _lastEffectSpawnRadius + _effectRepeatDistance)
            {
                float ringPerimeter = Mathf.PI * _expandingRadius * 2;

                // At radius 3 the perimeter is about 18.85, so spacing 1 gives about 19.1 degrees
                // and about 20 effects per ring.
                float angleOffset = _effectSpacingAroundRing * 360f / ringPerimeter;

                // The bound runs past 360, so the last effect lands close to the first one.
                for (float i = 0; i <= 360f + angleOffset; i += angleOffset)
                {
                    // Rotating the captured forward around world up keeps the ring flat regardless
                    // of the object's tilt.
                    Quaternion rot = Quaternion.AngleAxis(i, Vector3.up);

                    GameObject effect = Instantiate(_ringEffect, 
                                                    _spawnPosition + rot * _forward * _expandingRadiusMax, 
                                                    Quaternion.identity);
                }

                _lastEffectSpawnRadius = _expandingRadiusMax;
            }

            // Later frames inside the cooldown skip all player checks.
            if (Time.time <= _lastTimeDamage + _damageCooldown)
            {
                return;
            }

            //Damage ring from here instead of CrushOnTrigger because the ring disappears shortly after expanding and needs to damage a lot faster
            if (PlayerController.Instance.transform.position.y < _spawnPosition.y - _damageRingHeight * 0.5f ||
                PlayerController.Instance.transform.position.y > _spawnPosition.y + _damageRingHeight * 0.5f)
            {
                return;
            }
                
            // Measured in 3D, so a player high in the height slab reads slightly farther out than
            // their horizontal distance.
            float sqrMagnitudeDist = Vector3.SqrMagnitude(PlayerController.Instance.transform.position - _spawnPosition);

            // Squared bounds match the squared distance, avoiding square roots.
            float maxRingDist = _expandingRadiusMax * _expandingRadiusMax;
            float minRingDist = _expandingRadiusMin * _expandingRadiusMin;

            if (sqrMagnitudeDist <= maxRingDist && sqrMagnitudeDist >= minRingDist)
            {
                PlayerController.Instance.SendEvent(new DamageInteractionEvent(this, 
                                                                               DamageType.Burrowed, 
                                                                               1, 
                                                                               DeathType.Damage));
                // Time of the last hit, which starts the cooldown checked above.
                _lastTimeDamage = Time.time;
            }
        }
    }
}
