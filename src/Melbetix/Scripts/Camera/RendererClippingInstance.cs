/*
 * Pairs a collider with a validity flag that starts true when the instance is created.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Camera
{
	public class RendererClippingInstance
	{
		public Collider ClipCollider;
		public bool IsStillValid;

		public RendererClippingInstance(Collider col)
		{
			ClipCollider = col;
			IsStillValid = true;
		}
	}
}
