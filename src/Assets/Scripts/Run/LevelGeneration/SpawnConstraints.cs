/*
 * Decides which platform cells may host an object and places the object on a spawn region.
 * PlaceInRegion first sets the facing, then moves the ground anchor (or the pivot) to the region
 * centre at its highest cell. It then drops the object onto the ground found by a downward raycast
 * and, if two ground anchors exist, tilts it to match the ground between them. It returns false
 * only when the main ground raycast misses.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
	using Physics = UnityEngine.Physics;
	public class SpawnConstraints : MonoBehaviour
	{
		/// <summary>
		/// Rays start TraceOffset above the point and travel TraceOffset + TraceDistance, so they
		/// cover 1 unit above to 50 units below it.
		/// </summary>
		public const float TraceOffset = 1f;
		public const float TraceDistance = 50f;

		public Vector3 MinimumSpawnSize { get { return _minimumSpawnSize; } }

		[SerializeField] private float _groundOffset = 0;

		public float GroundOffset { get { return _groundOffset; } }

		[SerializeField] private SpawnFaceType _faceType = SpawnFaceType.Back;

		public SpawnFaceType FaceType { get { return _faceType; } }
		
		[SerializeField] private Transform _centerGroundAnchor;

		[SerializeField, Tooltip("If both StartGroundAnchor and EndGroundAnchor are set, this object will set its rotation based on where the anchors land.")]
		private Transform _startGroundAnchor;

		[SerializeField, Tooltip("If both StartGroundAnchor and EndGroundAnchor are set, this object will set its rotation based on where the anchors land.")]
		private Transform _endGroundAnchor;

		/// <summary>
		/// An empty list means only Ground cells are accepted.
		/// </summary>
		[SerializeField] private List<PlatformCellContainer.CellType> _allowedTypes = new List<PlatformCellContainer.CellType>();
		[SerializeField] private Vector3 _minimumSpawnSize = new Vector3( 3f, 1f, 3f );

		public bool FilterCell(PlatformCellContainer.Cell cell)
		{
			// Claimed cells are rejected before the type check.
			if (cell == null || cell.IsClaimed)
				return false;

			if (_allowedTypes.Count == 0)
				return cell.Type == PlatformCellContainer.CellType.Ground;

			return _allowedTypes.Contains(cell.Type);
		}

		public bool PlaceInRegion( PlatformCellContainer.SpawnRegion region ) {

			// The rotation must be set before moving, because the anchor position used below
			// depends on it.
			switch ( FaceType )
			{
				case SpawnFaceType.Back:
					transform.rotation = Quaternion.LookRotation( Vector3.back );
					break;
				case SpawnFaceType.Forward:
					transform.rotation = Quaternion.LookRotation( Vector3.forward );
					break;
				case SpawnFaceType.PlatformRotation:
					transform.rotation = region.Rotation ;
					break;
				case SpawnFaceType.RegionLengthwise:
					transform.rotation = region.LengthwiseRotation;
					break;
				case SpawnFaceType.RegionCrosswise:
					// Crosswise is the lengthwise rotation turned 90 degrees about world up.
					transform.rotation = region.LengthwiseRotation * Quaternion.AngleAxis( 90f, Vector3.up );
					break;


				case SpawnFaceType.Unmodified:
				default :
					break ;
			}

			RaycastHit hit;

			// Get the initial up position to cast the ray from.
			Vector3 position = _centerGroundAnchor != null ? _centerGroundAnchor.position : transform.position;

			// NaN marks that no cell has been seen yet. If the region spans no cells, the value
			// stays NaN and the Center height is kept.
			float topmostHeight = float.NaN ;
			for ( int x = region.StartX; x <= region.EndX; x++ ) {
				for ( int y = region.StartY; y <= region.EndY; y++ ) {
					var pos = region.Container.GetCellWorldPosition( x, y ) ;
					if ( float.IsNaN( topmostHeight ) || pos.y > topmostHeight ) {
						topmostHeight = pos.y ;
					}
				}
			}

			var raycastPoint = region.Center ;
			if ( !float.IsNaN( topmostHeight ) ) {
				raycastPoint.y = topmostHeight ;
			}

			// Moves the object so the anchor lands on raycastPoint. Example: anchor at (1,0,1) and
			// point at (5,2,5) shift the object by (4,2,4). If the ground ray then misses, the
			// object stays here and false is returned.
			transform.position += raycastPoint - position ;

			// Update position in case we moved the gameobject along the X and Z axes.
			position = _centerGroundAnchor != null ? _centerGroundAnchor.position : transform.position;

			// Raycast to put the spawned item on the ground.
			if ( Physics.Raycast( position + Vector3.up * TraceOffset, Vector3.down, out hit, TraceOffset + TraceDistance, Physics.AllLayers, QueryTriggerInteraction.Ignore ) ) {
				// Example: a hit at y = 3 with GroundOffset 0.5 puts the anchor at y = 3.5.
				Vector3 groundPosition = hit.point + Vector3.up * GroundOffset;
				transform.position += groundPosition - position;
			} else {
				// Was unable to get a valid position to place down, return immediately.
				return false;
			}

			if ( _startGroundAnchor != null && _endGroundAnchor != null ) {

				position = _centerGroundAnchor != null ? _centerGroundAnchor.position : transform.position;

				// cur is the current heading from the start anchor to the end anchor. It is
				// compared with the heading between their ground hits, and the difference is
				// applied as a local rotation. If either ray misses, the rotation is left as is
				// and true is still returned.
				Quaternion cur = Quaternion.LookRotation( _endGroundAnchor.position - _startGroundAnchor.position );

				// Raycast to put the spawned item on the ground.
				if ( Physics.Raycast( _startGroundAnchor.position + Vector3.up * TraceOffset, Vector3.down, out hit, TraceOffset + TraceDistance, Physics.AllLayers, QueryTriggerInteraction.Ignore ) ) {

					Vector3 groundPos0 = hit.point + Vector3.up * GroundOffset;
					if ( Physics.Raycast( _endGroundAnchor.position + Vector3.up * TraceOffset, Vector3.down, out hit, TraceOffset + TraceDistance, Physics.AllLayers, QueryTriggerInteraction.Ignore ) ) {

						Vector3 groundPos1 = hit.point + Vector3.up * GroundOffset;

						Quaternion target = Quaternion.LookRotation( groundPos1 - groundPos0 );

						Quaternion offset = Quaternion.Inverse( cur ) * target;

						transform.rotation = transform.rotation * offset;
					}

				}
			}

			return true;
		}

		/// <summary>
		/// Runs when the component is added or reset in the editor, so new instances start with
		/// Ground allowed.
		/// </summary>
		void Reset()
		{
			_allowedTypes.Clear();
			_allowedTypes.Add(PlatformCellContainer.CellType.Ground);
		}

		private void OnDrawGizmosSelected() {
			// Draws the minimum spawn size as a box centred on the pivot and turned with the
			// object.
			Gizmos.matrix = Matrix4x4.TRS( transform.position, transform.rotation, Vector3.one ) ;
			Gizmos.color = new Color( 0f, 1f, 1f, 0.25f ) ;
			Gizmos.DrawCube( Vector3.zero, _minimumSpawnSize ) ;
			Gizmos.color = Color.white ;
		}
	}
}
