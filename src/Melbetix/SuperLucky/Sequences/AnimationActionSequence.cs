/*
 * Serialized list of action IDs, each with a pause after it, plus a flag that makes the list
 * repeat; AnimationActionSequenceController steps through it.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Sequences
{
    [System.Serializable]
    public class AnimationActionSequence
    {
        [System.Serializable]
        public class SequenceItem
        {
            [SerializeField]
            private string _actionId;

            /// <summary>
            /// Seconds to wait after the action, or beats when the sequence controller advances on
            /// music beats.
            /// </summary>
            [SerializeField]
            private float _waitAfter;

            public string ActionId { get { return _actionId; } }
            public float WaitAfter { get { return _waitAfter; } }
        }

        [SerializeField]
        private bool _loopSequence;

        [SerializeField]
        private SequenceItem[] _sequenceItems;

        public bool ShouldLoopSequence { get { return _loopSequence; } }

        public int SequenceItemCount { get { return _sequenceItems.Length; } }

        public SequenceItem GetSequenceItem(int index)
        {
            return _sequenceItems[index];
        }
    }
}
