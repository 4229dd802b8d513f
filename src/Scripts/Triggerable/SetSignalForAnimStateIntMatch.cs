/*
 * Polls an Animator integer parameter every frame and sends a shared-trigger signal of 1 when it
 * equals the goal value, or 0 when it does not. A signal is sent only when the result changes from
 * the last value sent.
 */
using Melbetix.Unity.Events;
using UnityEngine;

namespace MelbeTix.SuperLucky.Triggerable
{
    public class SetSignalForAnimStateIntMatch : MonoBehaviour
    {


        [SerializeField,Tooltip("The name of the integer variable in the Animator parameter list")]
        private string _animStateIntName;


        [SerializeField,Tooltip("The signal to set to true / false depending on animation state")]
        private string _signalName;


        [SerializeField,Tooltip("When the animator's 'Anim State Int Name' variable equals the 'goalAnimState' int value, the signal will be set to true")]
        private int _goalAnimState;

        [SerializeField]
        private Animator _animator;

        /// <summary>
        /// Starts at 0, so nothing is sent until the parameter first matches; after that each
        /// change sends once.
        /// </summary>
        private int _lastSignalValue;

        private void Update()
        {
            CheckIfAnimatorIntMatchesGoal();
        }

        private void CheckIfAnimatorIntMatchesGoal()
        {
            // With no animator or an empty parameter name, the check is skipped and no signal is
            // sent.
            if (_animator != null && !string.IsNullOrEmpty(_animStateIntName))
            {
                // Convert.ToInt32 turns a match into 1 and a mismatch into 0.
                int setSignalValue = System.Convert.ToInt32(_animator.GetInteger(_animStateIntName) == _goalAnimState);
                if (setSignalValue != _lastSignalValue)
                {
                    _lastSignalValue = setSignalValue;
                    SharedTrigger.SendSignal(this, _signalName, setSignalValue, gameObject);
                }
                
            }
        }


    }

}
