/*
 * Rejects a snap only when the other edge's object also has this validator and both share at least
 * one non-empty exclusive category. If the other object lacks the validator, the snap is always
 * allowed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
    public class ExclusiveSnapEdgeValidator : SnapEdgeValidator
    {
        [SerializeField]
        private List<string> _exclusives = new List<string>();

        public override bool CanSnapTo(SnapEdge other)
        {
            var otherExclusive = other.GetComponent<ExclusiveSnapEdgeValidator>();

            if (otherExclusive == null)
            {
                return true;
            }

            // Every pair of categories is compared, skipping null or empty entries on either side,
            // so an empty list never blocks anything. For example, ["door", "wall"] against
            // ["wall"] returns false. The comparison is ordinal and case-sensitive.
            for (var i = 0; i < _exclusives.Count; i++)
            {
                var thisCategory = _exclusives[i];

                if (string.IsNullOrEmpty(thisCategory))
                {
                    continue;
                }

                for (var j = 0; j < otherExclusive._exclusives.Count; j++)
                {
                    var otherCategory = otherExclusive._exclusives[j];

                    if (string.IsNullOrEmpty(otherCategory))
                    {
                        continue;
                    }

                    if (string.Equals(thisCategory, otherCategory))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
