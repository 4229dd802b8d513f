/*
 * Keeps the object's world rotation fixed at the local rotation it had at Start, however its
 * parent turns.
 */
using UnityEngine;

namespace Melbetix.Unity.Effects
{
    public class LocalToWorldRotation : MonoBehaviour
    {
        private Quaternion _localRotation;

        void Start()
        {
            _localRotation = transform.localRotation;
        }

        void Update()
        {
            transform.rotation = _localRotation;
        }
    }
}
