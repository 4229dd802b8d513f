/*
 * Forces the given Animator to a set normalized playback time at start.
 */
using UnityEngine;

public class SetAnimationTime : MonoBehaviour
{
	public Animator anim;
	public float normalizedTime;
	public string animName;

	private void Start()
	{
		anim.ForceStateNormalizedTime(normalizedTime);
	}
}
