/*
 * Sets an animator bool parameter to a fixed value whenever the state it sits on is entered.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Animators
{
    public class SetBoolOnStateEnter : StateMachineBehaviour
    {
        [SerializeField]
        private string _property;

        [SerializeField]
        private bool _value;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (string.IsNullOrEmpty(_property))
                return;

            animator.SetBool(_property, _value);
        }
    }
}
