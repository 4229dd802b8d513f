/*
 * Sends TriggerToSend, with this GameObject as its source, each time the base class reports a
 * player entering, and draws the output trigger link as a gizmo in the editor.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Triggerable
{
    public class SendTriggerOnPlayerTrigger : TriggerOnPlayerTrigger
    {
        [SharedTrigger(VisualLinkType.Trigger, true)]
        public string TriggerToSend;

        /// <summary>
        /// Unlike the collision variant, there is no height check here.
        /// </summary>
        protected override void OnPlayerEnter(PlayerController player)
        {
            SharedTrigger.Send(this, TriggerToSend, gameObject, ClockworkTriggerType.Manual);
        }

        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawOutputTrigger(TriggerToSend,this);
        }
    }
}
