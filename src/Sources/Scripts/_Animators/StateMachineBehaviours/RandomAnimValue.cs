/*
 * Writes a random float, int or bool into an animator parameter, on either state entry or
 * sub-state-machine entry, as chosen by SendFunction.
 */
using System;
using UnityEngine;

namespace Melbetix.SuperLucky.Animators
{
    public class RandomAnimValue : StateMachineBehaviour
    {
        [Header("General")]
        public Stimulus SendFunction;
        public RandomAnimValueType AnimValueType;

        [Header("Float")]
        public float FloatValueMinimum = 0f;

        [Header("Int")]
        public int IntValueMinimum = 0;

        public string AnimValueName = string.Empty;
        public float FloatValueMaximum = 1f;
        public int IntValueMaximum = 1;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (SendFunction != Stimulus.OnStateEnter)
                return;

            SendAnimValue(animator);
        }

        public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
        {
            if (SendFunction != Stimulus.OnStateMachineEnter)
                return;

            SendAnimValue(animator);
        }

        private void SendAnimValue(Animator animator)
        {
            switch (AnimValueType)
            {
                case RandomAnimValueType.Float:
                    // The float range includes both ends, so min 0 and max 1 can yield exactly 1.
                    animator.SetFloat(AnimValueName, UnityEngine.Random.Range(FloatValueMinimum, FloatValueMaximum));
                    break;
                case RandomAnimValueType.Int:
                    // The int maximum is exclusive. With the defaults of 0 and 1, the result is
                    // always 0, so use max = highest wanted value + 1.
                    animator.SetInteger(AnimValueName, UnityEngine.Random.Range(IntValueMinimum, IntValueMaximum));
                    break;
                case RandomAnimValueType.Bool:
                    // Range(0, 2) yields 0 or 1, which converts to false or true with even odds.
                    animator.SetBool(AnimValueName, Convert.ToBoolean(UnityEngine.Random.Range(0, 2)));
                    break;
            }
        }

        public enum RandomAnimValueType
        {
            Float,
            Int,
            Bool
        }

        public enum Stimulus
        {
            OnStateEnter,
            OnStateMachineEnter
        }
    }
}
