/*
 * Sends the shared trigger named TriggerToSend only when SendTheTrigger is called from outside,
 * and draws that output link as a gizmo in the editor.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Triggerable
{
    public class SendTrigger
        : MonoBehaviour
    {
        [SharedTrigger(VisualLinkType.Trigger, true)]
        public string TriggerToSend;

        public void SendTheTrigger()
        {
            SharedTrigger.Send(this, TriggerToSend, gameObject, ClockworkTriggerType.Manual);
        }

        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawOutputTrigger(TriggerToSend,this);
        }
    }
}
