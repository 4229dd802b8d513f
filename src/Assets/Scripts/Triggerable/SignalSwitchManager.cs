/*
 * Counts how many of a set of SignalSwitch components are on whenever a listened-for trigger
 * arrives, or whenever CheckSwitches is called directly. It then sends the trigger of each
 * MultiSwitchTrigger whose required count equals that number exactly. Example: with three switches
 * and two of them on, an entry requiring 2 fires, while entries requiring 1 or 3 do not. Several
 * entries with the same count all fire.
 */
using System;
using UnityEngine;
using Melbetix.Unity.Events;

namespace Melbetix.SuperLucky.Triggerable
{
    [Serializable]
    public class MultiSwitchTrigger
    {
        [Tooltip("The number of switches that must be thrown to fire the trigger.")]
        [SerializeField]
        private int _numberOfSwitchesRequired;

        [SerializeField]
        [Tooltip("The sharedTrigger string to be sent when the number of switches have been thrown.")]
        [Melbetix.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
        private string _sendTrigger;

        /// <summary>
        /// The manager compares this value with equality, not at-least, so the trigger fires only
        /// at that exact count.
        /// </summary>
        public int GetNumberOfSwitchesRequired() { return _numberOfSwitchesRequired; }

        public string GetSendTrigger() { return _sendTrigger; }
    }

    public class SignalSwitchManager : MonoBehaviour
    {
        [SerializeField]
        private SignalSwitch[] _switches;

        [SerializeField]
        private MultiSwitchTrigger[] _triggers;

        [SerializeField]
        [Melbetix.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, false)]
        private string _receiverOnSwitchThrown;

        private void Start()
        {
            // When no receiver name is set, nothing listens, and the count runs only if something
            // calls CheckSwitches directly.
            if (!string.IsNullOrEmpty(_receiverOnSwitchThrown))
            {
                SharedTrigger.Listen(this, CheckSwitches, _receiverOnSwitchThrown);
            }
        }

        public void CheckSwitches()
        {
            int numSwitchesThrown = 0;

            for(int i=0; i<_switches.Length; i++)
            {
                SignalSwitch curSwitch = _switches[i];
                // Null slots in the array are skipped and counted as off.
                if (curSwitch != null && curSwitch.On)
                {
                    numSwitchesThrown++;
                }
            }

            for(int i=0; i<_triggers.Length; i++)
            {
                MultiSwitchTrigger curTrigger = _triggers[i];

                if(curTrigger != null && numSwitchesThrown == curTrigger.GetNumberOfSwitchesRequired())
                {
                    SharedTrigger.Send(this, curTrigger.GetSendTrigger(), gameObject);
                }
            }
        }
    }
}
