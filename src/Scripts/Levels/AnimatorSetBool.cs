/*
 * Drives one bool parameter of an assigned Animator from a shared trigger. Start subscribes React
 * to the trigger named in _receiveTrigger and, when _setBoolOnStart is set, applies the value at
 * once. Every later trigger writes the same fixed _value again rather than toggling it.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Animators
{
    /// <summary>
    /// sets an animator bool parameter when hook triggers
    /// </summary>
    public class AnimatorSetBool : MonoBehaviour
    {
        #region private fields

        [SerializeField]
        Animator _myAnimator;
        [SerializeField]
        string _boolToSet;
        [SerializeField]
        bool _value;
        [SerializeField]
        bool _setBoolOnStart;
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, false), Tooltip("The sharedTrigger string to listen for")]
        string _receiveTrigger;

        #endregion

        #region private methods

        void Start()
        {
            Melbetix.Unity.Events.SharedTrigger.Listen(this, React, _receiveTrigger);

            if (_setBoolOnStart && _myAnimator != null)
            {
                _myAnimator.SetBool(_boolToSet, _value);
            }
        }

        void React()
        {
            // With no Animator assigned, the trigger is ignored instead of throwing.
            if (_myAnimator != null)
            {
                _myAnimator.SetBool(_boolToSet, _value);
            }
        }

        #endregion

    }
}
