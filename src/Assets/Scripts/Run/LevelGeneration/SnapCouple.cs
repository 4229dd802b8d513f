using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration {
    public class SnapCouple : MonoBehaviour {

		[ SerializeField ]
		private Transform _startAnchor ;

		[ SerializeField ]
		private Transform _endAnchor ;

		/// <summary>
		/// StartPosition, EndPosition and CenterPosition read both anchors, so check this first.
		/// </summary>
		public bool IsValid => _startAnchor != null && _endAnchor != null ;

		public Transform StartAnchor => _startAnchor ;
		public Transform EndAnchor => _endAnchor ;

		public Vector3 StartPosition => _startAnchor.position ;
		public Vector3 EndPosition => _endAnchor.position ;

		/// <summary>
		/// Midpoint of the two anchors, e.g. start (0,0,0) and end (4,0,2) give (2,0,1).
		/// </summary>
		public Vector3 CenterPosition => ( StartPosition + EndPosition ) * 0.5f ;

		/// <summary>
		/// Snap two transforms
		/// </summary>
		/// <param name="origin">The transform that we'd like to be snapping, this transform will be modified by the snap calculation.</param>
		/// <param name="anchor">The transform of the object we would like to snap the origin to.</param>
		/// <param name="targetPosition">The desired global location of the anchor.</param>
		/// <param name="targetRotation">The desired global rotation of the anchor.</param>
		public static void Snap(Transform origin, Transform anchor, Vector3 targetPosition, Quaternion targetRotation ) {

			// Find the difference between the anchor's rotation and the origin's rotation.
			Quaternion rot = Quaternion.Inverse( anchor.rotation ) * origin.rotation ;

			// Set the origin rotation to be the difference between the anchor's rotation and target rotation.
			origin.rotation = targetRotation * rot ;

			// Calculate the difference between target position and anchor position, and shift origin accordingly.
			origin.position += ( targetPosition - anchor.position ) ;
		}

		/// <summary>
		/// Rotates and moves this object so its start anchor sits at targetPosition with
		/// targetRotation. _startAnchor must be set.
		/// </summary>
		public void SnapStart( Vector3 targetPosition, Quaternion targetRotation ) {
			Snap( transform, _startAnchor, targetPosition, targetRotation ) ;
		}

	}

}
