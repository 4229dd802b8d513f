/*
 * Plays scale animations by writing a BloopMode into the Animator's "ScaleMode" integer. Static
 * helpers forward a mode to the component on a GameObject, a Component's GameObject or its
 * descendants.
 */
using UnityEngine;

public class AnimationBloop : MonoBehaviour
{
	public enum BloopMode
	{
		None,
		Despawn,
		SpawnSpringy,
		SpawnFast,
		Grow,
		Shrink,
		BloopVertical,
		BloopHorizontal,
		Pulse,
		DespawnUniform,
	}

	public Animator BloopAnimator;

	/// <summary>
	/// Unity calls Reset in the editor when the component is added or reset, which prefills the
	/// Animator from the same GameObject.
	/// </summary>
	private void Reset()
	{
		BloopAnimator = GetComponent<Animator>();
	}

	public void Bloop(BloopMode mode)
	{
		if (BloopAnimator != null)
		{
			// The cast sends the enum's position, with None as 0 and Despawn as 1, so reordering
			// members changes what the Animator receives.
			BloopAnimator.SetInteger("ScaleMode", (int)mode);
		}
	}

	public static void DoBloop(GameObject go, BloopMode mode, bool deep = false)
	{
		if (go == null)
		{
			return;
		}
		AnimationBloop aBloop = go.GetComponent<AnimationBloop>();
		if (aBloop != null)
		{
			aBloop.Bloop(mode);
		}
	}

	public static void DoDeepBloop(GameObject go, BloopMode mode, bool ignoreFirst = false)
	{
		if (!ignoreFirst)
		{
			DoBloop(go, mode);
		}
		// AnimationBloop always includes itself in the search, so skip it during a deep search.
		AnimationBloop[] aBloops = go.GetComponentsInChildren<AnimationBloop>();
		for (int i = 0; i < aBloops.Length; ++i)
		{
			if (aBloops[i].transform == go.transform)
			{
				continue;
			}
			aBloops[i].Bloop(mode);
		}
	}

	public static void DoBloop(Component comp, BloopMode mode)
	{
		if (comp == null)
		{
			return;
		}

		DoBloop(comp.gameObject, mode);
	}
}
