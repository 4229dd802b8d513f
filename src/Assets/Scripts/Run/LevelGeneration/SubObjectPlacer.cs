using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
	/// <summary>
	/// These components are responsible for placing collectables on PlatformEdges.
	/// </summary>
	public abstract class SubObjectPlacer : MonoBehaviour
	{
		/// <summary>
		/// Tried when this placer fails. Subclasses call it through TryFallbackPlacer.
		/// </summary>
		[SerializeField] private SubObjectPlacer _fallbackPlacer;

		public SubObjectPlacer FallbackPlacer { get { return _fallbackPlacer; } }

		/// <returns>True if the object has an edge that can use.  False otherwise.</returns>
		public abstract bool TryPlacement(GameObject platform);

		protected bool TryFallbackPlacer(GameObject platform)
		{
			// Only a placer naming itself is excluded; longer chains are followed as set.
			if ( _fallbackPlacer != null && _fallbackPlacer != this ) {
				return _fallbackPlacer.TryPlacement(platform);
			}
			return false;
		}
	}
}
