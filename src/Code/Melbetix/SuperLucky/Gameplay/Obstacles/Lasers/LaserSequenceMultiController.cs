/*
 * Plays one of several sequences on one of several players. The choice is made by two indices set
 * beforehand through SetSequenceIndex and SetPlayerIndex, which each take a single int, and then
 * Play is called.
 */
using System.Collections.Generic;
using Melbetix.Unity.Debug;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Obstacles.Lasers
{
    public class LaserSequenceMultiController : MonoBehaviour
    {
        [SerializeField] private List<LaserSequence> _laserSequences;
        [SerializeField] private List<LaserSequencePlayer> _laserSequencePlayers;

        private int _currentSequenceIndex = 0;
        private int _currentPlayerIndex = 0;

        public void SetSequenceIndex(int index)
        {
            _currentSequenceIndex = index;
        }

        public void SetPlayerIndex(int index)
        {
            _currentPlayerIndex = index;
        }

        public void Play()
        {
            // Out-of-range indices are logged and nothing plays. The indices are never clamped, so
            // callers must set valid ones.
            if (_currentSequenceIndex < 0 || _currentSequenceIndex >= _laserSequences.Count)
            {
                DebugMelbetix.LogErrorFormat("LaserSequenceMultiController on {0} is attempting to play sequence at {1} (out of bounds!)", name, _currentSequenceIndex);
                return;
            }

            if (_currentPlayerIndex < 0 || _currentPlayerIndex >= _laserSequencePlayers.Count)
            {
                DebugMelbetix.LogErrorFormat("LaserSequenceMultiController on {0} is attempting to use player at {1} (out of bounds!)", name, _currentPlayerIndex);
                return;
            }

            LaserSequence sequence = _laserSequences[_currentSequenceIndex];
            LaserSequencePlayer player = _laserSequencePlayers[_currentPlayerIndex];
            
            // SetSequence rewinds the player to frame 0 before Play starts it, so each call
            // restarts the sequence from the beginning.
            player.SetSequence(sequence);
            player.Play();
        }
    }
}
