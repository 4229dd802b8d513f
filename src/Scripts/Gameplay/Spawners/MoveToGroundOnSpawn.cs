/*
 * On Start, casts a ray down up to _maxDistance and snaps the object onto whatever it hits, raised
 * by _groundOffset. It destroys the object when the ray finds nothing and _destroyOnFail is set.
 */
using UnityEngine;
using Melbetix.Unity;

namespace Melbetix.SuperLucky.Gameplay.Spawners {
    using Physics = UnityEngine.Physics;
    public class MoveToGroundOnSpawn : MonoBehaviour {
        [SerializeField] private float _groundOffset = 0.075f;
        [SerializeField] private float _maxDistance = 1f;
        [SerializeField] private bool _destroyOnFail = true;
        [SerializeField] private bool _destroyOnSameLayer = true;

        void Start() {
            RaycastHit hit;
            if (Physics.Raycast(transform.position, Vector3.down, out hit, _maxDistance)) {
                // When _destroyOnSameLayer is set, landing on an object of the same layer destroys
                // this one even if _destroyOnFail is off.
                if (_destroyOnSameLayer && hit.transform.gameObject.layer == gameObject.layer) {
                    Destroy(gameObject);
                } else {
                    // With the default offset, the object rests 0.075 units above the hit point.
                    transform.position = hit.point + Vector3.up * _groundOffset;
                }
            } else if (_destroyOnFail) {
                // destroy ourselves if we didn't find anything
                Destroy(gameObject);
            }
        }
    }
}
