/*
 * Holds several NodeSequence components and tracks which one is active. The index starts at 0. An
 * out-of-range request logs an error and leaves the current index unchanged.
 */
using System.Collections.Generic;
using Melbetix.Unity.Debug;
using UnityEngine;

namespace Melbetix.SuperLucky.Sequences
{
    public class NodeSequenceSelector : MonoBehaviour
    {
        [SerializeField] List<NodeSequence> _sequences = new List<NodeSequence>();
        int _sequenceIndex = 0;

        /// <summary>
        /// An empty list makes this throw, even at the default index.
        /// </summary>
        public NodeSequence GetActiveSequence() => _sequences[_sequenceIndex];
        public void SetSequenceIndex(int index)
        {
            if( index < 0 || index >= _sequences.Count)
            {
                DebugMelbetix.LogErrorFormat("Attempting to set NodeSequenceSelector._sequenceIndex on {0} out of range. Attempted value: {1}", name, index);
                return;
            }

            _sequenceIndex = index;
        }
    }
}
