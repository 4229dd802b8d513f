/*
 * Writes a fixed integer to a named Animator parameter each time the shared trigger in
 * _receiveTrigger fires. Start registers React as the listener and, unlike the bool variant,
 * writes nothing at start.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Animators
{
    /// <summary>
    /// sets an animator integer parameter when hook triggers
    /// </summary>
    public class AnimatorSetInteger : MonoBehaviour
    {
        #region private fields

        [SerializeField]
        Animator _myAnimator;
        [SerializeField]
        string _integerToSet;
        [SerializeField]
        int _value;
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, false), Tooltip("The sharedTrigger string to listen for")]
        string _receiveTrigger;

        #endregion

        #region private methods

        void Start()
        {
            Melbetix.Unity.Events.SharedTrigger.Listen(this, React, _receiveTrigger);
        }

        void React()
        {
            // A missing Animator makes each trigger a no-op.
            if (_myAnimator != null)
            {
                _myAnimator.SetInteger(_integerToSet, _value);
            }
        }

        #endregion

    }
}
