/*
 * Animator state behaviour that sends the configured message up the animator's hierarchy when its
 * state is entered or exited. An empty name sends nothing, and a missing receiver raises no error.
 */
using UnityEngine;

public class SendMessageOnAimStateChange : StateMachineBehaviour 
{
	public string StateEnterMessage; 
	public string StateExitMessage;

	public override void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
	{
		if (string.IsNullOrEmpty(StateEnterMessage))
		{
			return;
		}
		animator.SendMessageUpwards( StateEnterMessage, SendMessageOptions.DontRequireReceiver );
	}

	public override void OnStateExit( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
	{
		if (string.IsNullOrEmpty(StateExitMessage))
		{
			return;
		}
		animator.SendMessageUpwards( StateExitMessage, SendMessageOptions.DontRequireReceiver );
	}
}
