/*
 * Listens for one shared trigger and, each time it arrives, toggles every non-null switch in its
 * list. Depending on _silentToggle, it uses SilentToggle, which still plays effects and animation
 * but sends no signal or trigger, or the normal Toggle.
 */
using UnityEngine;
using Melbetix.Unity.Events;

namespace Melbetix.SuperLucky.Triggerable
{
    public class SignalSwitchToggleGroup : MonoBehaviour
    {
        [SerializeField]
        private SignalSwitch[] _switches;

        [Tooltip("The trigger which is received to toggle the switches")]
        [SerializeField]
        [Melbetix.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, false)]
        private string _startToggleTrigger;

        [Tooltip("If true, switches will toggle but not send triggers/signals")]
        [SerializeField]
        private bool _silentToggle = true;

        private void Start()
        {
            if (!string.IsNullOrEmpty(_startToggleTrigger))
            {
                // An empty trigger name registers no listener, so the group never toggles
                // anything.
                SharedTrigger.Listen(this, ToggleSwitches, _startToggleTrigger);
            }
        }

        private void ToggleSwitches()
        {
            for(int i=0; i<_switches.Length; i++)
            {
                if (_switches[i] != null)
                {
                    // Both paths respect each switch's CanToggle rule. A one-shot switch that has
                    // already been thrown shows its fail feedback instead of flipping.
                    if (_silentToggle)
                    {
                        _switches[i].SilentToggle();
                    }
                    else
                    {
                        _switches[i].Toggle();
                    }
                }
            }
        }
    }
}
