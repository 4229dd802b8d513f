/*
 * Plain mutable holder for a reticle's world position and active flag.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Player
{
	public class AimReticleState
	{
		public Vector3 ReticleWorldPosition;

		public bool IsReticleActive;
	}
}
