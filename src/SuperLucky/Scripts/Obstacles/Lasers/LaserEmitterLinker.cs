/*
 * Links one emitter to emitters found under each listed transform, appending them one way to that
 * emitter's links. The list is also exposed by count and index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Obstacles.Lasers
{
    public class LaserEmitterLinker : MonoBehaviour
    {
        [SerializeField]
        private List<Transform> _transforms = new List<Transform>();

        public int LinkedTransformCount
        {
            get
            {
                return _transforms.Count;
            }
        }

        public Transform GetLinkedTransform(int index)
        {
            // Plain list indexing, so an index outside 0..LinkedTransformCount-1 throws
            // ArgumentOutOfRangeException.
            return _transforms[index];
        }

        /// <summary>
        /// A null argument falls back to the first emitter on this object or its children; nothing
        /// is linked if none exists. Each call appends again, so calling twice duplicates links.
        /// </summary>
        public void TryLink(BaseLaserEmitter myEmitter)
        {
            if(myEmitter == null)
            {
                myEmitter = GetComponentInChildren<BaseLaserEmitter>();

                if(myEmitter == null)
                {
                    return;
                }
            }

            for (int i = 0; i < _transforms.Count; i++)
            {
                Transform t = _transforms[i];

                // Empty slots and transforms with no emitter beneath them are skipped.
                if (t == null) continue;

                var emitter = t.GetComponentInChildren<BaseLaserEmitter>();

                if (emitter == null) continue;

                myEmitter.AddLinkedEmitter(emitter);
            }
        }
    }
}
