/*
 * Sends a shared trigger whenever an AnimationEffects component on this object or its children
 * reports an animation event whose name matches _animKeyFrameEvent, ignoring case. Start
 * subscribes to that component's AnimationCallback and OnDestroy unsubscribes. _addedDelegate
 * records whether the subscription was made. If no AnimationEffects is found at Start, nothing is
 * ever sent.
 */
using Melbetix.SuperLucky.EditorHelpers;
using System;
using UnityEngine;

namespace Melbetix.SuperLucky.Triggerable
{
    [AddComponentMenu("")]
    [Obsolete("Use SharedTriggerable instead")]
    public class SendSharedTriggersOnKeyFrame : MonoBehaviour
    {
        [SerializeField]
        string _animKeyFrameEvent = "GentCat_TwirlPoof_Magic";

        [Tooltip("Send this sharedtrigger when animation event occurs")]
        [SharedTrigger(VisualLinkType.Trigger, true)]
        [SerializeField]
        string _sharedTriggerToSend = "DefaultMagicTrigger";

        AnimationEffects _animationEffects = null;
        /// <summary>
        /// Prevents subscribing twice and prevents removing a handler that was never added.
        /// </summary>
        bool _addedDelegate = false;

        // Use this for initialization
        void Start()
        {
            _animationEffects = GetComponentInChildren<AnimationEffects>();
            if (_animationEffects != null)
            {
                if (!_addedDelegate)
                {
                    _animationEffects.AnimationCallback += TriggerCallback;
                    _addedDelegate = true;
                }
            }
        }

        private void OnDestroy()
        {
            if (_addedDelegate && _animationEffects != null)
            {
                _animationEffects.AnimationCallback -= TriggerCallback;
            }
        }

        void TriggerCallback(string eventName)
        {
            // The ordinal ignore-case comparison treats names that differ only in letter case as
            // equal.
            if (String.Compare(eventName, _animKeyFrameEvent, System.StringComparison.OrdinalIgnoreCase) == 0)
            {
                Melbetix.Unity.Events.SharedTrigger.Send(_sharedTriggerToSend, this.gameObject);
            }
        }
    }
}
