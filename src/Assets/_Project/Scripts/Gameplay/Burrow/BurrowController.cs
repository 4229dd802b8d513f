/*
 * Holds the burrow-related components: two types with no members, a puzzle that fires shared
 * triggers when every listed tile signal agrees, and a collider that asks whatever touches it to
 * begin, end or toggle burrowing. BurrowPuzzle runs from SharedTrigger listeners set up in Start
 * and reads signal states from GameConfiguration. BurrowStateChanger routes every collision and
 * trigger callback through OnTriggerEnter, which sends a BurrowStateEvent to the touching
 * collider.
 */
using System.Collections.Generic;
using UnityEngine;
using Melbetix.Events;
using Melbetix.Unity;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Events;
using Melbetix.Unity.Utility;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Interactions;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Gameplay.Pickups;
using Melbetix.SuperLucky.Gameplay.Motors.Player;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.Motors;

namespace Melbetix.SuperLucky.Gameplay.Burrow
{
    public class IgnoreBurrowBump : MonoBehaviour
    {
    }

    public class PreventBurrowExit : MonoBehaviour
    {
    }
    
    public class BurrowPuzzle : MonoBehaviour
    {
        /// <summary>
        /// Signal names that make up the puzzle; blank entries are skipped in every check.
        /// </summary>
        [SerializeField] private List<string> _tileSignals;
        [SerializeField] private List<string> _autoBurrowPairTriggers;
        /// <summary>
        /// Latches once completion fires, so later triggers never resend the completion triggers.
        /// </summary>
        private bool _hasBeenCompleted = false;
        
        [SerializeField, SharedTrigger(VisualLinkType.Trigger)] private string _puzzleCompletedTrigger;
        [SerializeField, SharedTrigger(VisualLinkType.Trigger)] private string _allOPuzzleCompletedTrigger;
        [SerializeField, SharedTrigger(VisualLinkType.Trigger)] private string _allXPuzzleCompletedTrigger;

        private void Start()
        {
            // Each non-empty trigger name re-runs the evaluation, so the puzzle is rechecked
            // whenever any paired trigger fires.
            for (int i = 0; i < _autoBurrowPairTriggers.Count; i++)
            {
                if (!string.IsNullOrEmpty(_autoBurrowPairTriggers[i]))
                {
                    SharedTrigger.Listen(this, EvaluatePuzzleCompletion, _autoBurrowPairTriggers[i]);                    
                }
            }
        }

        /// <summary>
        /// Returns true only if every named tile signal currently has the given state, and stops at
        /// the first mismatch. With no named tiles it returns true for either state.
        /// </summary>
        private bool CheckIfAllTilesMatchState(bool stateToCheck)
        {
            for (int i = 0; i < _tileSignals.Count; i++)
            {
                if (!string.IsNullOrEmpty(_tileSignals[i]))
                {
                    bool success = GameConfiguration.HasSignalState(new SharedTriggerable.SignalState()
                    {
                        Name = _tileSignals[i],
                        State = stateToCheck
                    });
                    if (!success)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        
        private void EvaluatePuzzleCompletion()
        {
            if (_hasBeenCompleted) return;

            // True counts as X and false as O. Example: tiles A=true and B=true give X true and O
            // false, so the X trigger and the general trigger fire.
            bool haveAllTilesBeenCompletedAsStateX = CheckIfAllTilesMatchState(true);
            bool haveAllTilesBeenCompletedAsStateO = CheckIfAllTilesMatchState(false);
            
            if (haveAllTilesBeenCompletedAsStateX || haveAllTilesBeenCompletedAsStateO)
            {
                // Both checks pass only when no tile is named, and then the else-if makes the X
                // trigger win.
                if (haveAllTilesBeenCompletedAsStateX && !string.IsNullOrEmpty(_allXPuzzleCompletedTrigger))
                {
                    SharedTrigger.Send(this, _allXPuzzleCompletedTrigger, gameObject);
                }
                else if (haveAllTilesBeenCompletedAsStateO && !string.IsNullOrEmpty(_allOPuzzleCompletedTrigger))
                {
                    SharedTrigger.Send(this, _allOPuzzleCompletedTrigger, gameObject);
                }
                // The general completion trigger is sent alongside whichever X or O trigger
                // applies, even when neither of those is set.
                if (!string.IsNullOrEmpty(_puzzleCompletedTrigger))
                {
                    SharedTrigger.Send(this, _puzzleCompletedTrigger, gameObject);
                }
                _hasBeenCompleted = true;
            }
        }
    }

    public class BurrowStateChanger : Element
    {
        // Will toggle burrow state when the player Collides with this object. Is based on where the burrow is currently happening
        // Toggle will start or end burrow depending on the situation
        // AlwaysEnter and AlwaysExit will do what it suggests
        private enum BurrowChangeType
        {
            Toggle,
            AlwaysEnter,
            AlwaysExit,
        }
        [SerializeField] private BurrowChangeType _burrowChanger;
        
        // Determines this object acts as a burrowable mound
        [SerializeField] private bool _isBurrowMound = true;
        
        // Player will start burrow state when entering the trigger
        [SerializeField] private bool _activateOnEnter = true;
        
        // Player will start/end burrow state as they stay in the trigger
        [SerializeField] private bool _activateOnStay = true;

        /// <summary>
        /// Collision contacts are forwarded to the trigger handler, so solid colliders behave like
        /// triggers.
        /// </summary>
        private void OnCollisionEnter(Collision collision)
        {
            if (!_activateOnEnter)
            {
                return;
            }

            OnTriggerEnter(collision.collider);
        }

        /// <summary>
        /// Stay contact resends the event only on mounds with stay activation. Because it goes
        /// through OnTriggerEnter, it also needs _activateOnEnter.
        /// </summary>
        private void OnCollisionStay(Collision collision)
        {
            if (!_isBurrowMound || !_activateOnStay)
                return;

            OnTriggerEnter(collision.collider);
        }
        
        private void OnTriggerStay(Collider collider)
        {
            if (!_isBurrowMound || !_activateOnStay)
                return;

            OnTriggerEnter(collider);
        }
        
        private void OnTriggerEnter(Collider collider)
        {
            if (!_activateOnEnter)
            {
                return;
            }

            // Toggle puts the mound flag in the event and leaves the choice to the receiver. The
            // other two request a fixed begin or end.
            switch (_burrowChanger)
            {
                case BurrowChangeType.Toggle:
                    collider.SendEvent(new BurrowStateEvent(this, _isBurrowMound));
                    break;
                case BurrowChangeType.AlwaysEnter:
                    collider.SendEvent(new BurrowStateEvent(this, BurrowStateEvent.BurrowStateEventType.BeginBurrow));
                    break;
                case BurrowChangeType.AlwaysExit:
                    collider.SendEvent(new BurrowStateEvent(this, BurrowStateEvent.BurrowStateEventType.EndBurrow));
                    break;
            }
        }
    }
}
