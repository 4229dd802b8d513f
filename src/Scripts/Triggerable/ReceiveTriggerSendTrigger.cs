/*
 * Forwards triggers: Start registers one listener for each non-empty name in _receiveTriggers, and
 * each trigger received sends _sendTrigger with this GameObject as its source.
 */
using Melbetix.Unity.Debug;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Triggerable
{
	/// <summary>
    /// Sends a trigger whenever any of the chosen triggers is received
    /// </summary>
    public class ReceiveTriggerSendTrigger : MonoBehaviour
    {
        [Tooltip("The triggers which are received to toggle the switches")]
        [SerializeField] private string[] _receiveTriggers;

        [Tooltip("Trigger sent when trigger is received.")]
        [SerializeField] private string _sendTrigger;

        private void Start()
        {
            for (int i = 0; i < _receiveTriggers.Length; i++)
            {
                // Blank entries are skipped, so no listener is registered for an empty name.
                if (!string.IsNullOrEmpty(_receiveTriggers[i]))
                    SharedTrigger.Listen(this, DoTriggerSend, _receiveTriggers[i]);
            }
        }

        private void DoTriggerSend()
        {
            // With no send name set, a received trigger does nothing.
            if (!string.IsNullOrEmpty(_sendTrigger))
                SharedTrigger.Send(this, _sendTrigger, gameObject, ClockworkTriggerType.Manual);
        }
    }
}
