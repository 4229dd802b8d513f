/*
 * On each enable, sets the Trigger animation trigger either on the player's visual controller or
 * on this object's Animator. Both are skipped when Trigger is null or empty.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using System;
using UnityEngine;

namespace Melbetix.SuperLucky.Triggerable
{
    [AddComponentMenu("")]
    [Obsolete("Use SharedTriggerable instead")]
    public class SetAnimTriggerOnEnable : MonoBehaviour
    {
        public Animator Animator;

        public string Trigger;

        public bool TriggerOnPlayer;

        void OnEnable()
        {
            if (!String.IsNullOrEmpty(Trigger))
            {
                if (TriggerOnPlayer)
                {
                    PlayerController.Instance.VisualController.SetAnimTrigger(Trigger);
                }
                else
                {
                    // Falls back to an Animator on this GameObject and caches it in the field. If
                    // there is none, no trigger is set.
                    if (Animator == null)
                    {
                        Animator = GetComponent<Animator>();
                    }

                    if (Animator != null)
                    {
                        Animator.SetTrigger(Trigger);
                    }
                }
            }
        }
    }
}
