using UnityEngine;

// Stop all on transition to make sure this animator is no longer triggered if it's revived while the state is already dead.
public class StopAllOnTransition : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        AnimationEffects anim = animator.GetComponent<AnimationEffects>();

        if (anim != null) anim.StopAll();
    }
}
