/*
 * Puts this GameObject's Animator into StateName at Start. The default LayerIndex of -1 leaves the
 * layer choice to Animator.Play.
 */
using UnityEngine;

public class AnimationSetStartState : MonoBehaviour {
	
	public string StateName;
	public int LayerIndex = -1;

	void Start () {
		if(StateName != string.Empty){
			Animator animator = GetComponent<Animator>();
			if(animator != null){
				animator.Play(StateName, LayerIndex);		
			}
			
		}
	}
}
