/*
 * Sets or increments an animator integer parameter whenever its state is entered.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Animators
{
    public class SetIntegerOnStateEnter : StateMachineBehaviour
    {
        [SerializeField]
        private string _property;

        [SerializeField]
        private int _value;

        [SerializeField]
        private bool _addValue;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (string.IsNullOrEmpty(_property))
                return;

            if (_addValue)
                animator.SetInteger(_property, animator.GetInteger(_property) + _value);
            else
                animator.SetInteger(_property, _value);
        }
    }
}
