/*
 * Hides one hit indicator per swipe interaction, working backwards from the last array entry, and
 * destroys the puck's GameObject after a delay once every indicator is hidden.
 */
using Melbetix.Events;
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Minigames.HockeyPuck
{
    public class PuckController : MonoBehaviour
    {
        [SerializeField] private GameObject[] _hitIndicators = null;
        private int _numHitIndicatorsLeft = 0;
        [SerializeField] private float _delayBeforeDestroy = 2;

        void Start()
        {
            // Returning here skips the handler registration, so a puck with no indicators never
            // reacts to swipes.
            if (_hitIndicators == null || _hitIndicators.Length == 0)
            {
                Melbetix.Unity.Debug.DebugMelbetix.LogError("[PuckController] Missing REQUIRED 'Hit Indicators' for '" + name + "'");
                return;
            }

            _numHitIndicatorsLeft = _hitIndicators.Length;

            this.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);
        }

        private void OnSwipeInteraction(SwipeInteractionEvent e)
        {
            // Mark the event that it has been handled.
            e.Accept();
            
            _numHitIndicatorsLeft--;
            // With 3 indicators, swipes hide indexes 2, 1 and 0; the third swipe reaches zero and
            // schedules the destroy.
            _hitIndicators[_numHitIndicatorsLeft].SetActive(false);
            if (_numHitIndicatorsLeft == 0)
            { 
                Destroy(gameObject, _delayBeforeDestroy);
            }
        }
    }
}
