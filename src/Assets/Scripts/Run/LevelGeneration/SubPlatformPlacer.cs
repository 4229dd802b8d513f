/*
 * Base for placers that try fitting content between an entrance and exit edge.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration {
	public abstract class SubPlatformPlacer : MonoBehaviour
	{
		public abstract bool TryPlacement( PlatformSnapPlacer placer, SnapEdge entrance, SnapEdge exit ) ;
	}

}
