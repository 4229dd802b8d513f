/*
 * Keeps a static list of enabled sign receivers that senders can search, and lets a sender set the
 * sign text once. OnEnable adds a receiver to the list and OnDisable removes it, so the list holds
 * only enabled receivers, in enable order. SetSignText prefers a localized text component in the
 * children and falls back to a TextMeshPro on the same object.
 */
using Melbetix.Unity.Debug;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    public class AutoSignReceiver : MonoBehaviour
    {
        /// <summary>
        /// This list is shared by every receiver. GetReceiver indexes into it directly, so indices
        /// change whenever a receiver is enabled or disabled.
        /// </summary>
        private static List<AutoSignReceiver> _receivers = new List<AutoSignReceiver>();
        private bool _signSetBySender = false;

        public static int GetReceiverCount() { return _receivers.Count; }

        public static AutoSignReceiver GetReceiver(int index) { return _receivers[index]; }

        private void OnEnable()
        {
            _receivers.Add(this);
        }

        private void OnDisable()
        {
            _receivers.Remove(this);
        }

        public bool SetSignText(string locTerm)
        {
            // A receiver accepts text only once. Later calls log an error and return false, even
            // when they pass the same term.
            if(_signSetBySender)
            {
                DebugMelbetix.LogError("Sign text already set on AutoSignReceiver: " + gameObject.name);
                return false;
            }

            // With a Localize component, the string is used as a localization term. With only a
            // TextMeshPro, the same string becomes the visible text as-is.
            I2.Loc.Localize localizeText = GetComponentInChildren<I2.Loc.Localize>();

            if(localizeText == null)
            {
                TextMeshPro textMeshPro = GetComponent<TextMeshPro>();

                if(textMeshPro == null)
                {
                    
                }
                else
                {
                    textMeshPro.text = locTerm;
                    _signSetBySender = true;
                }
            }
            else
            {
                localizeText.Term = locTerm;
                _signSetBySender = true;
            }

            // Returns false when neither component is found, because the flag stays unset.
            return _signSetBySender;
        }
    }
}
