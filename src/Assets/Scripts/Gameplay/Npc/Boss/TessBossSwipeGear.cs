/*
 * Counts swipe interaction events. Each swipe below the threshold sends _sendTrigger and plays
 * _animatorTrigger. The swipe that reaches _numTailSwipesToComplete sends the final trigger and
 * animation instead, resets the count and starts a cooldown.
 */
using UnityEngine;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Interactions;
using Melbetix.Unity.Events;

namespace Melbetix.SuperLucky.Gameplay.Npc.Boss
{
    public class TessBossSwipeGear : Element
    {
        [SerializeField]
        [SharedTrigger(VisualLinkType.Trigger, true),
        Tooltip("The sharedTrigger string to send")]
        string _sendTrigger = null;
        
        [SerializeField]
        [SharedTrigger(VisualLinkType.Trigger,true),
        Tooltip("The final sharedTrigger string to send")]
        string _finalSendTrigger = null;

        [SerializeField] Animator _animator = null;
        [SerializeField] string _animatorTrigger;
        [SerializeField] string _finalAnimatorTrigger;
        
        int _numTailSwipes = 0;
        [SerializeField] int _numTailSwipesToComplete = 10;
        [SerializeField] float _cooldownAfterFinal = 10f;
        /// <summary>
        /// Starts at -10, so with the default 10 second cooldown, swipes are accepted from time 0.
        /// A cooldown of 15 would block swipes for the first 5 seconds.
        /// </summary>
        float _lastTimeFinal = -10f;

        void Start()
        {
            Events.RegisterEventHandler<SwipeInteractionEvent>(OnTailSwipe);
        }

        void OnTailSwipe(SwipeInteractionEvent e)
        {
            // Swipes during the cooldown are dropped without being counted.
            if (Time.time < _lastTimeFinal + _cooldownAfterFinal)
            {
                return;
            }
                
            _numTailSwipes++;

            // With 10 swipes to complete, swipes 1 to 9 take the regular branch and the 10th takes
            // the final one.
            if (_numTailSwipes < _numTailSwipesToComplete)
            {
                if (!string.IsNullOrEmpty(_sendTrigger))
                {
                    SharedTrigger.Send(this, _sendTrigger, gameObject, ClockworkTriggerType.Manual);
                }

                if (_animator != null && !string.IsNullOrEmpty(_animatorTrigger))
                {
                    _animator.SetTrigger(_animatorTrigger);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(_finalSendTrigger))
                {
                    SharedTrigger.Send(this, _finalSendTrigger, gameObject, ClockworkTriggerType.Manual);
                }

                if (_animator != null && !string.IsNullOrEmpty(_finalAnimatorTrigger))
                {
                    _animator.SetTrigger(_finalAnimatorTrigger);
                }
                
                // The count restarts from zero, so the next cycle again needs the full number of
                // swipes once the cooldown ends.
                _numTailSwipes = 0;
                _lastTimeFinal = Time.time;
            }
        }
    }
}
