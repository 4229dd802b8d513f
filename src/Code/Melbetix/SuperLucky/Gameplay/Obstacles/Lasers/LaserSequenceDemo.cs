/*
 * Each time the player finishes, hands it the next sequence in the list, wrapping back to the
 * first; with three sequences the order is 0, 1, 2, 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Obstacles.Lasers
{
    public class LaserSequenceDemo : MonoBehaviour
    {
        [SerializeField]
        private LaserSequencePlayer _player;

        [SerializeField]
        private List<LaserSequence> _sequences;

        private int _currentSequenceIndex;

        private void Update()
        {
            if (_player == null)
                return;

            if (_player.IsDone)
            {
                // Only the sequence is swapped here, so the player must already be playing for the
                // new sequence to run.
                _player.SetSequence(_sequences[_currentSequenceIndex]);
                _currentSequenceIndex = (_currentSequenceIndex + 1) % _sequences.Count;
            }
        }
    }
}
