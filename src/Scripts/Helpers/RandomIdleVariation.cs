using UnityEngine;

namespace Melbetix.Unity.Animation
{
	using Animator = UnityEngine.Animator;
	public class RandomIdleVariation : StateMachineBehaviour {
		
		public float min = 0.0f;
		public float max = 1.0f;
		public string ParameterName = "IdleVariation";
		
		// OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			animator.SetFloat(ParameterName, Random.Range(min, max));
		}
		
		// OnStateMachineEnter is called when entering a state machine via its Entry Node
		public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
		{
			animator.SetFloat(ParameterName, Random.Range(min, max));
		}
	}
}
