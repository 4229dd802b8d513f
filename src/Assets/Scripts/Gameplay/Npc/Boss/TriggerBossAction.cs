/*
 * Boss action that fires an optional animator trigger and sends an optional shared trigger,
 * skipping each one that is unset. DoAction never calls ActionCompleted, so completion has to be
 * signalled through that public method from elsewhere.
 */
using UnityEngine;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Events;

namespace Melbetix.SuperLucky.Gameplay.Npc.Boss
{
    public class TriggerBossAction : BossAction
    {
        public Animator Animator;
        public string AnimTrigger;

        [SerializeField]
        [SharedTrigger(VisualLinkType.Trigger, true),
        Tooltip("The sharedTrigger string to be sent")]
        string _sendTrigger = null;
        
        protected override void DoAction()
        {
            if (Animator != null && !string.IsNullOrEmpty(AnimTrigger))
            {
                Animator.SetTrigger(AnimTrigger);  
            }

            if (!string.IsNullOrEmpty(_sendTrigger))
            {
                SharedTrigger.Send(_sendTrigger, gameObject, ClockworkTriggerType.Manual);
            }
        }
    }
}
