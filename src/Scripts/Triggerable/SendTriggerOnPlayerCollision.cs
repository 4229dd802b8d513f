/*
 * Sends TriggerToSend when the base class reports a player entering, optionally only for players
 * above this object, and draws the output link as a gizmo.
 */
using Melbetix.Events;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Triggerable
{
    public class SendTriggerOnPlayerCollision : TriggerOnPlayerCollision
    {
        [SharedTrigger(VisualLinkType.Trigger, true)]
        public string TriggerToSend;
        public bool OnlySendIfAbove;

        protected override void OnPlayerEnter(PlayerController player)
        {
            if (OnlySendIfAbove)
            {
                // Compares pivot heights: a player at the same y or lower is ignored, so a player
                // at y 2.0 on an object at y 2.0 sends nothing.
                if (player.transform.position.y <= transform.position.y)
                    return;
            }

            SharedTrigger.Send(this, TriggerToSend, gameObject, ClockworkTriggerType.Manual);
        }

        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawOutputTrigger(TriggerToSend,this);
        }
    }
}
