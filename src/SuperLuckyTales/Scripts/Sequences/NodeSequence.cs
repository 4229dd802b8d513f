/*
 * Supplies jump targets by index. Targets come either from a fixed list of transforms or, when a
 * target provider is assigned, from that provider for a configured number of jumps. In the
 * provider case an optional final return target can replace the last jump.
 */
using System.Collections.Generic;
using Melbetix.SuperLucky.Gameplay.BossBattle;
using UnityEngine;

namespace Melbetix.SuperLucky.Sequences
{
    public class NodeSequence : MonoBehaviour
    {
        [SerializeField] TargetProvider _targetProvider;
        [SerializeField] int _jumpCountWithTargetProvider;
        [SerializeField] Transform _finalReturnTarget;
        [SerializeField] List<Transform> _transforms = new List<Transform>();
        /// <summary>
        /// With a provider the count is the configured jump count, and the list is ignored.
        /// </summary>
        public int TransformCount => _targetProvider != null ? _jumpCountWithTargetProvider : _transforms.Count;

        public Transform GetTransform(int sequence)
        {
            if (_targetProvider != null)
            {
                //use last sequence for the final jump that uses the last transform
                if (sequence == _jumpCountWithTargetProvider - 1)
                {
                    if (_finalReturnTarget != null)
                    {
                        return _finalReturnTarget;
                    }
                }

                return _targetProvider.GetTargetTransform();
            }
            // The list indexer throws on an index outside 0..Count-1.
            return _transforms[sequence];
        }

        void OnDrawGizmosSelected()
        {
            for (var index = 0; index < _transforms.Count; index++)
            {
                var t = _transforms[index];
                if (t == null)
                {
                    continue;
                }
                Gizmos.DrawSphere(t.position, 0.25f);
                // Lines join only consecutive entries that are both non-null.
                if (index > 0)
                {
                    var previous = _transforms[index - 1];
                    if (previous != null)
                    {
                        Gizmos.DrawLine(previous.position, t.position);
                    }
                }
            }
        }
    }
}
