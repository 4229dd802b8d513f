/*
 * Animator state behaviour that sets the Head and Eyes layer weights to zero while its state is
 * active.
 */
using UnityEngine;

public class StopBlinking : StateMachineBehaviour
{
 public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
 {
  animator.SetLayerWeight(animator.GetLayerIndex("Head"), 0f);
  animator.SetLayerWeight(animator.GetLayerIndex("Eyes"), 0f);
 }
 /// <summary>
 /// On exit, sets both layers back to full weight, undoing the zeroing done on entry.
 /// </summary>
 public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
 {
  animator.SetLayerWeight(animator.GetLayerIndex("Head"), 1f);
  animator.SetLayerWeight(animator.GetLayerIndex("Eyes"), 1f);
 }
}
