/*
 * When enabled, sends a configured shared trigger only if every name in the costume list matches
 * the active head or body costume name, ignoring case.
 */
using System;
using Melbetix.SuperLucky.Player;
using UnityEngine;
using Melbetix.Unity.Events;

namespace Melbetix.SuperLucky.Events
{
    public class CostumeSendTrigger : MonoBehaviour
    {
        [Tooltip("Trigger sent when the costume requirement is met.")]
        [SerializeField]
        private string _sendTrigger;

        public string[] CostumesRequired;

        void OnEnable()
        {
            // Every entry must match. A null entry or any mismatch stops without sending, and an
            // empty array sends at once.
            for (int i = 0; i < CostumesRequired.Length; ++i)
            {
                var requiredCostume = CostumesRequired[i];
                if (requiredCostume != null)
                {
                    if (String.Compare(PlayerCostumeManager.Instance.ActiveCostumeHead.name, requiredCostume, StringComparison.OrdinalIgnoreCase) != 0 &&
                        String.Compare(PlayerCostumeManager.Instance.ActiveCostumeBody.name, requiredCostume, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }

            DoTriggerSend();
        }

        private void DoTriggerSend()
        {

            // An empty trigger name sends nothing.
            if (!string.IsNullOrEmpty(_sendTrigger))
            {
                SharedTrigger.Send(this, _sendTrigger, gameObject, ClockworkTriggerType.Manual);
            }
        }
    }
}
