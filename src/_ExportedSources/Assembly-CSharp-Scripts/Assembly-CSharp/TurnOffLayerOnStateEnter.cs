/*
 * Animator state behaviour that sets the weight of layer LayerToDisable (default 1) to zero
 * whenever its state is entered.
 */
using UnityEngine;

public class TurnOffLayerOnStateEnter : StateMachineBehaviour
{
	public int LayerToDisable = 1;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.SetLayerWeight(LayerToDisable, 0f);
	}
}
