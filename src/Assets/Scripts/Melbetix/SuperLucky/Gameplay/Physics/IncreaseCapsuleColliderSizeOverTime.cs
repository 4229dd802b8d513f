/*
 * Grows a CapsuleCollider's height and radius linearly, from the size read in Start to the targets
 * given by SetIncreaseValues, advancing each frame by a per-second rate and clamping at the
 * targets.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Physics
{
    public class IncreaseCapsuleColliderSizeOverTime : MonoBehaviour
    {
        CapsuleCollider _collider;

        float _initialHeight;
        float _initialRadius;

        float _endHeight;
        float _endRadius;

        float _increaseHeightRatio;
        float _increaseRadiusRatio;

        float _timeToIncrease;
        bool _wasSizeSet;

        void Start()
        {
            _collider = GetComponent<CapsuleCollider>();
            _initialHeight = _collider.height;
            _initialRadius = _collider.radius;
        }

        public void SetIncreaseValues(float height, float radius, float timeToIncrease)
        {
            _endHeight = height;
            _endRadius = radius;
            _timeToIncrease = timeToIncrease;

            _wasSizeSet = true;

            // Rates are units per second measured from the size recorded in Start, so Start must
            // have run first; for example, height 1 to 3 over 4 seconds gives 0.5 per second.
            _increaseHeightRatio = (_endHeight - _initialHeight) / timeToIncrease;
            _increaseRadiusRatio = (_endRadius - _initialRadius) / timeToIncrease;
        }

        void Update()
        {
            if (!_wasSizeSet)
            {
                return;
            }

            _collider.radius += _increaseRadiusRatio * Time.deltaTime;
            _collider.height += _increaseHeightRatio * Time.deltaTime;

            // Each dimension is clamped separately, so each stops at its own target.
            if (_collider.height > _endHeight)
            {
                _collider.height = _endHeight;
            }

            if (_collider.radius > _endRadius)
            {
                _collider.radius = _endRadius;
            }
        }
    }
}
