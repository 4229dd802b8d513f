/*
 * On each enable, waits Delay through HelperFunctions.DelayAction, then sends the shared trigger
 * and sets the animation trigger. Each step is skipped when its name is null or empty. The
 * animation trigger goes to the player's visual controller when TriggerOnPlayer is set, otherwise
 * to Animator, falling back to one on this GameObject. FormerlySerializedAs keeps values saved
 * under TriggerName on SharedTriggerName.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.Player;
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Melbetix.SuperLucky.Triggerable
{
    [AddComponentMenu("")]
    [Obsolete("Use SharedTriggerable instead")]
    public class SendTriggerOnEnable : Element
    {
        public float Delay;

        [Header("AnimTrigger")]
        public Animator Animator;

        public string AnimTrigger;

        public bool TriggerOnPlayer;

        [Header("SharedTrigger")]
        [SharedTrigger(VisualLinkType.Trigger, true)]
        [FormerlySerializedAs("TriggerName")]
        public string SharedTriggerName;

        void OnEnable()
        {
            HelperFunctions.DelayAction(this, SendTriggers, Delay);
        }

        /// <summary>
        /// The shared trigger is sent before the animation trigger. The two steps are independent,
        /// so either can be configured alone.
        /// </summary>
        void SendTriggers()
        {
            if (!String.IsNullOrEmpty(SharedTriggerName))
            {
                Melbetix.Unity.Events.SharedTrigger.Send(this, SharedTriggerName, this.gameObject);
            }

            if (!String.IsNullOrEmpty(AnimTrigger))
            {
                if (TriggerOnPlayer)
                {
                    PlayerController.Instance.VisualController.SetAnimTrigger(AnimTrigger);
                }
                else
                {
                    if (Animator == null)
                    {
                        Animator = GetComponent<Animator>();
                    }

                    if (Animator != null)
                    {
                        Animator.SetTrigger(AnimTrigger);
                    }
                }
            }
        }

        void OnDrawGizmos()
        {
            VisualLinkManager.DrawOutput(SharedTriggerName, this, VisualLinkType.Trigger);
        }
    }
}
