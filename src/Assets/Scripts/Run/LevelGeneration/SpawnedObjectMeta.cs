using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
	public class SpawnedObjectMeta : MonoBehaviour
	{
		/// <summary>
		/// Starts valid. Only Invalidate changes it, and nothing sets it back.
		/// </summary>
		private bool _isValid = true;

		/// <summary>
		/// Whether or not this object meta is in a valid state.
		/// </summary>
		public bool IsValid { get { return _isValid; } }

		public Transform StartConnector;
		public Transform EndConnector;

		public Transform StartPositionAnchor ;
		public Transform EndPositionAnchor ;

		public string Slot ;

		public PlatformSnapPlacer.PlacementRegion Region { get ; private set ; }

		/// <summary>
		/// Returns the (local) distance between the start and end level objects.
		/// </summary>
		/// <returns></returns>
		public float CalculateLength() {
			// Either connector missing gives 0. Otherwise it is measured between world positions.
			if ( StartConnector == null || EndConnector == null ) {
				return 0f ;
			} else {
				return Vector3.Distance( StartConnector.position, EndConnector.position ) ;
			}
		}

		/// <summary>
		/// Uses the position anchor, then the start connector, then this object's own position, so
		/// it always has a value.
		/// </summary>
		public Vector3 StartPosition {
			get {
				if ( StartPositionAnchor != null ) {
					return StartPositionAnchor.position ;
				}
				if ( StartConnector != null ) {
					return StartConnector.position ;
				}
				return transform.position;
			}
		}

		public Vector3 EndPosition {
			get {
				if ( EndPositionAnchor != null ) {
					return EndPositionAnchor.position ;
				}
				if ( EndConnector != null ) {
					return EndConnector.position ;
				}
				return transform.position;
			}
		}

		/// <summary>
		/// Invalidates this object.  Used when an object passes validation, but its fallbacks (and sub fallbacks) are still not valid.
		/// </summary>
		public void Invalidate() {
			_isValid = false;
		}

		/// <summary>
		/// Only stores the region; nothing else is updated.
		/// </summary>
		public void SetRegion( PlatformSnapPlacer.PlacementRegion region ) {
			Region = region ;
		}
	}
}
