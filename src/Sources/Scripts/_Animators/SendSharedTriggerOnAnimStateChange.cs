/*
 * Sends shared triggers when an animator state is entered and exited.
 */
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Animators
{
    public class SendSharedTriggerOnAnimStateChange : StateMachineBehaviour
    {
        [SerializeField]
        private string _stateEnterTrigger;

        [SerializeField]
        private string _stateExitTrigger;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // The animator is passed as the sender. Null is cast to GameObject so the call
            // resolves to the overload that takes a GameObject.
            SharedTrigger.Send(animator, _stateEnterTrigger, (GameObject)null);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            SharedTrigger.Send(animator, _stateExitTrigger, (GameObject)null);
        }
    }
}
