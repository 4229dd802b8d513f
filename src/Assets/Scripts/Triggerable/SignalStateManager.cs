/*
 * Tracks whether each configured named signal currently matches its expected on/off value, and
 * fires shared triggers when the number of matching entries reaches a set count. Start registers
 * one listener per entry in _states. Each listener turns the signal value into a boolean, where
 * greater than zero means true, and passes it to SignalReceived. SignalReceived updates the set of
 * satisfied entry indices and the counter they share. Triggers fire only from IncrementCounter, so
 * a count that goes down never fires anything.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Melbetix.Unity.Events;

namespace Melbetix.SuperLucky.Triggerable
{
    public class SignalStateManager : MonoBehaviour
    {
        [Serializable]
        private struct MultiStateTrigger
        {
            [Tooltip("The number of states that must be true to fire the trigger.")]
            [SerializeField]
            private int _numberOfStatesRequired;
            public int NumberOfStatesRequired { get { return _numberOfStatesRequired; } }

            [SerializeField]
            [Tooltip("The sharedTrigger string to be sent when the number of states are true.")]
            [Melbetix.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
            private string _sendTrigger;
            public string SendTrigger { get { return _sendTrigger; } }
        }

        [SerializeField]
        private List<SharedTriggerable.SignalState> _states = new List<SharedTriggerable.SignalState>();

        [SerializeField]
        private MultiStateTrigger[] _triggers;

        private int _statesTrue;

        /// <summary>
        /// Holds the indices into _states that currently match, so an entry is counted once however
        /// often the same value repeats.
        /// </summary>
        private readonly HashSet<int> _satisfiedStates = new HashSet<int>();

        private void Start()
        {
            for (var i = 0; i < _states.Count; i++)
            {
                // Copying the loop variable gives each lambda its own index, not the final value
                // of i.
                var index = i;
                SharedTrigger.ListenForSignal(this, x => SignalReceived(_states[index].Name, x > 0), _states[index].Name);
            }

        }

        private void SignalReceived(string signal, bool state)
        {
            for (var i = 0; i < _states.Count; i++)
            {
                var signalState = _states[i];
                if (signalState.Name == signal)
                {
                    if (signalState.State == state)
                    {
                        if (_satisfiedStates.Add(i))
                        {
                            IncrementCounter();
                        }
                    }
                    else if (_satisfiedStates.Remove(i))
                    {
                        _statesTrue--;
                    }
                }
            }
        }

        private void IncrementCounter()
        {
            _statesTrue++;

            for (var i = 0; i < _triggers.Length; i++)
            {
                var t = _triggers[i];
                // Equality means a trigger fires only when the count rises onto its exact value:
                // with a requirement of 2, going from 1 to 2 fires, 2 to 3 does not, and dropping
                // to 1 then rising to 2 again fires again.
                if (_statesTrue == t.NumberOfStatesRequired)
                {
                    SharedTrigger.Send(this, t.SendTrigger, gameObject);
                }
            }
        }
    }
}
