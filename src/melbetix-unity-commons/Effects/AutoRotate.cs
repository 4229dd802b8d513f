/*
 * Spins its transform every frame at a fixed degrees-per-second rate on each axis, in self or
 * world space. Scaling by deltaTime keeps the speed independent of frame rate.
 */
using UnityEngine;

namespace Melbetix.Unity.Effects
{
    public class AutoRotate : MonoBehaviour
    {
        [SerializeField] private Vector3 _rotationalSpeedDegrees;
        [SerializeField] private Space _space = Space.Self;

        private Transform _transform;

        private void Awake()
        {
            _transform = transform;
        }

        private void Update()
        {
            _transform.Rotate(_rotationalSpeedDegrees * Time.deltaTime, _space);
        }
    }
}
