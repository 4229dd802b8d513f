/*
 * Animator state behaviours that report costume animation progress to
 * PlayerCostumeManager.Instance when their states are entered or exited, so the manager is told
 * when an equip or reaction animation reaches the state carrying the behaviour.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Player
{
    public class PlayerCostumeNotifyEquipComplete : UnityEngine.StateMachineBehaviour
    {
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);
            // Runs each time the animator enters the state this behaviour is attached to.
            PlayerCostumeManager.Instance.NotifyCostumeEquipComplete();
        }
    }

    public class PlayerCostumeNotifyReactionComplete : UnityEngine.StateMachineBehaviour
    {
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);
            PlayerCostumeManager.Instance.NotifyCostumeReactionComplete();
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);
            PlayerCostumeManager.Instance.NotifyCostumeEquipComplete();
        }
    }
}
