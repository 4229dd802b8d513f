/*
 * Registers for swipe interaction events at Start and answers each by accepting it and firing an
 * animator trigger, or only the first one when OnceOnly is set.
 */
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

namespace Melbetix.SuperLucky.Events
{
    public class SendAnimValueOnPlayerSwipe : Element
    {
        public Animator Animator;
        public string AnimatorTrigger;
        public bool OnceOnly;
        private bool _triggerFired;

        private void Start()
        {
            Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);
        }

        private void OnSwipeInteraction(SwipeInteractionEvent e)
        {
            // Equivalent to !OnceOnly || !_triggerFired; the event is accepted and marked fired
            // even when no Animator is assigned.
            if ((OnceOnly && !_triggerFired) ||
                (!OnceOnly))
            {
                e.Accept();
                if (Animator)
                {
                    Animator.SetTrigger(AnimatorTrigger);
                }
                _triggerFired = true;
            }
        }
    }
}
