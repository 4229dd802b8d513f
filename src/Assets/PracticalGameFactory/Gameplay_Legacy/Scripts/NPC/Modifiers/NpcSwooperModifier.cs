/*
 * On start, finds a child Animator if none is assigned, then turns on its FrontBack flag when
 * FrontBackSwoop is set.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Npc.Modifiers
{
	public class NpcSwooperModifier : MonoBehaviour
	{
		public Animator animator;
		public bool FrontBackSwoop;

		// Use this for initialization
		void Start ()
		{
			if (animator == null)
			{
				animator = GetComponentInChildren<Animator>();
			}

			if (animator != null)
			{
				if (FrontBackSwoop)
				{
					animator.SetBool("FrontBack", true);
				}
			}
		}
	}
}
