/*
 * Slides _toMove along the straight line between the _startX and _endX transforms. The local x
 * position of _lerpReference is the fraction of the way along, so an animation can drive the slide
 * by moving that reference. The spawner's lasers can also be switched on or off as a group.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Obstacles.Lasers
{
    public class LaserRails : MonoBehaviour
    {
        [SerializeField, Tooltip("The localPosition.x value of this transform is used as the positionLerp between _startX and _endX")]
        private Transform _lerpReference;
        [SerializeField] private Transform _startX;
        [SerializeField] private Transform _endX;
        [SerializeField] private Transform _toMove;

        [SerializeField]
        private LaserEmitterSpawner _spawner;

        public void SetLasersActive(bool state)
        {
            if (_spawner != null)
            {
                _spawner.SetLaserActive(state);
            }
        }

        private void LateUpdate()
        {
            if (_lerpReference == null || _startX == null || _endX == null)
                return;
            
            // Vector3.Lerp clamps this to 0..1, so x = 0.25 puts _toMove a quarter of the way from
            // start to end, and values outside the range stop at the ends.
            float positionLerp = _lerpReference.localPosition.x;
            _toMove.position = Vector3.Lerp(_startX.position, _endX.position, positionLerp);
        }

        private void OnDrawGizmosSelected()
        {
            if (_startX != null)
            {
                Gizmos.DrawRay(_startX.position, transform.forward);
            }

            if (_endX != null)
            {
                if (_startX != null)
                {
                    Gizmos.DrawLine(_startX.position, _endX.position);
                }
                
                Gizmos.DrawRay(_endX.position, transform.forward);
            }
        }
    }
}
