/*
 * On Awake, restarts the Animator's current base-layer state at a random normalized time.
 */
using UnityEngine;

public class RandomStartTime : MonoBehaviour {

	void Awake () {
		Animator anim = GetComponent<Animator>();
		
		if (anim != null)
		{
			AnimatorStateInfo info = anim.GetCurrentAnimatorStateInfo(0);

			anim.Play(info.fullPathHash, -1, Random.value);
		}
	}
		
}
