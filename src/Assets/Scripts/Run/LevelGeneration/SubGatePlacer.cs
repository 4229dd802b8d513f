/*
 * Places a gate across a randomly chosen platform edge. The edge's geometry limits on both sides
 * give the post positions, the gate is snapped midway between them, and the threat is stretched to
 * the gap. It fails without a cell container, without edges, or when either side finds no
 * geometry.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
	public class SubGatePlacer : SubObjectPlacer
	{
		[SerializeField] Transform _firstPost;
		[SerializeField] Transform _secondPost;
		[SerializeField] Transform _directionalAnchor;
		[SerializeField] Transform _scaledThreat;

		public override bool TryPlacement(GameObject platform)
		{

			var container = platform.GetComponent<PlatformCellContainer>();
			if (container == null)
				return false;

			var edges = container.Edges;
			if (edges.Count == 0)
				return false;

			var sample = HelperFunctions.RandomSample(edges);

			Vector3 leftPos = Vector3.zero;
			Vector3 rightPos = Vector3.zero ;

			RaycastHit hit ;
			if ( sample.FindGeometryEdge( out hit, false ) ) {
				leftPos = hit.point ;
			} else {
				return false ;
			}
			if ( sample.FindGeometryEdge( out hit, true ) ) {
				rightPos = hit.point ;
			} else {
				return false ;
			}

			// Default to using this as the directional anchor.
			if ( _directionalAnchor == null ) {
				// Assigned to the field, so later calls keep using the pivot.
				_directionalAnchor = transform ;
			}

			Vector3 dist = rightPos - leftPos ;
			// Removing height keeps the gate upright on sloped edges. Example: left (0,0,0), right
			// (4,1,0) gives direction (4,0,0), midpoint (2,0.5,0) and length 4.
			dist.y = 0;
			Quaternion rotation = Quaternion.LookRotation( dist ) ;
			SnapEdge.Snap( transform, ( leftPos + rightPos ) * 0.5f, rotation, _directionalAnchor.position, _directionalAnchor.rotation );

			_firstPost.position = leftPos;
			_secondPost.position = rightPos;

			Vector3 scale = _scaledThreat.localScale ;
			scale.z = dist.magnitude ;
			// Only local z scale changes, set to the flattened gap length.
			_scaledThreat.localScale = scale ;

			return true ;
		}
	}
}
