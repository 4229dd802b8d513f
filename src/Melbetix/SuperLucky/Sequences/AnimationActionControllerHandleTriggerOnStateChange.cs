/*
 * Lets an Animator state send a trigger name to the animation action system when the state is
 * entered or exited.
 */
using UnityEngine;
using Melbetix.Unity.Debug;

namespace Melbetix.SuperLucky.Sequences
{
    public class AnimationActionControllerHandleTriggerOnStateChange : StateMachineBehaviour
    {
        public string TriggerOnStateEnter;
        public string TriggerOnStateExit;

        private void RespondTo(Animator animator, string trigger)
        {
            if (string.IsNullOrEmpty(trigger))
            {
                return;
            }

            // The controller is reached through a proxy on the animator's own GameObject. An empty
            // name returns earlier and sends nothing, and a missing proxy is logged as an error
            // rather than thrown.
            AnimationActionControllerProxy controller = animator.GetComponent<AnimationActionControllerProxy>();
            if (controller != null)
            {
                controller.RespondTo(trigger);
            }
            else
            {
                DebugMelbetix.LogErrorFormat("Unable to handle action trigger {0} on animator {1}: No AnimationActionControllerProxy!", trigger, animator.name);
            }
        }

        override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            RespondTo(animator, TriggerOnStateEnter);
        }

        override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            RespondTo(animator, TriggerOnStateExit);
        }
    }
}
