/*
 * Sends a shared trigger once every tracked object has been destroyed. Start launches Check, which
 * wakes every _checkDelay seconds and scans the array. When no entry remains, it sends the trigger
 * and ends.
 */
using System.Collections;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Events;
using UnityEngine;

namespace SuperLucky.Scripts.Utilities
{
    public class SendTriggerWhenObjectsDestroyed : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] _objectsToTrack;

        [SerializeField, Tooltip("When these objects are destroyed, the trigger is sent."), SharedTrigger(VisualLinkType.Trigger, true)]
        private string       _triggerToSend;

        [SerializeField, Tooltip("How often to check if the objects are destroyed.")]
        private float        _checkDelay = 0.01f;

        private void Start()
        {
            StartCoroutine(Check());
        }

        private IEnumerator Check()
        {
            while (true)
            {
                yield return new WaitForSeconds(_checkDelay);

                var sendTrigger = true;
                for (var i = 0; i < _objectsToTrack.Length; i++)
                {
                    // Destroyed Unity objects compare equal to null, so a destroyed entry and an
                    // unassigned slot both count as gone. With an empty array, the trigger fires
                    // after the first wait.
                    if (_objectsToTrack[i] != null)
                    {
                        sendTrigger = false;
                        break;
                    }
                }

                if (sendTrigger)
                {
                    SharedTrigger.Send(this, _triggerToSend, gameObject, ClockworkTriggerType.Manual);
                    // Ending the coroutine here means the trigger is sent only once.
                    yield break;
                }
            }
        }
    }

}
