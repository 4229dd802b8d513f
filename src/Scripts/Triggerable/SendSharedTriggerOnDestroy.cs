/*
 * Sends the configured shared trigger, with this GameObject as its source, when the component is
 * destroyed.
 */
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Triggerable
{
    public class SendSharedTriggerOnDestroy : MonoBehaviour
    {
        [SerializeField]
        private string _trigger;

        private void OnDestroy()
        {
            SharedTrigger.Send(_trigger , gameObject, ClockworkTriggerType.Manual);
        }
    }
}
