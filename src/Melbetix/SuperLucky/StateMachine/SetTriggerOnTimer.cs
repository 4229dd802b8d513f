/*
 * Animator state behaviour that sets a named trigger a fixed number of seconds after the state is
 * entered.
 */
using System.Collections;
using Melbetix.SuperLucky.Audio;
using UnityEngine;

namespace Melbetix.SuperLucky.StateMachine
{
    public class SetTriggerOnTimer : StateMachineBehaviour
    {
        public float animationTime;
        public string trigger;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // A StateMachineBehaviour is not a MonoBehaviour and cannot start coroutines on its
            // own, so the wait is handed to StaticCoroutine. Each entry starts its own timer, so
            // entering twice within animationTime sets the trigger twice.
            StaticCoroutine.Do(SetTriggerAfterTimer(animator));
        }

        IEnumerator SetTriggerAfterTimer(Animator animator)
        {
            yield return new WaitForSeconds(animationTime);
            animator.SetTrigger(trigger);
        }
    }
}
