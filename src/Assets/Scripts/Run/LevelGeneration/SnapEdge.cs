using UnityEngine;
using UnityEngine.Serialization ;

namespace Melbetix.SuperLucky.LevelGeneration
{
	public class SnapEdge : MonoBehaviour
	{

		public Vector3 CubeRadius ;

		public enum Type
		{
			Point,
			Arc
		}
		public Type SnapType ;
		public bool IsSpace ;
	
		public bool CanBeEntrance = true ;
		public bool CanBeExit = true ;

		/// <summary>
		/// Whether these two can snap with us having any rotation.
		/// </summary>
		public bool CanBeRotated = true ;

		public float ArcDegrees = 20f ;

		public static void Snap( Transform transform, Vector3 targetPosition, Quaternion targetRotation, Vector3 referencePosition, Quaternion referenceRotation ) {

			// Find the difference between the reference's rotation and our rotation.
			Quaternion rot = Quaternion.Inverse( referenceRotation ) * transform.rotation ;

			// Find the local offset to the reference point.
			Vector3 anchorOffset = transform.InverseTransformPoint( referencePosition ) ;

			// Set our rotation to be the difference between the reference's rotation and target rotation.
			transform.rotation = targetRotation * rot ;

			// Calculate the difference between target position and the global refernce position without our rotation, and shift our position accordingly.
			transform.position += ( targetPosition - transform.TransformPoint( anchorOffset ) ) ;
		}

		public void CalculateArc( out Vector3 basePosition, out Quaternion minRotation, 
			out Quaternion maxRotation, out float radius ) {
			if ( SnapType != Type.Arc ) {
				basePosition = transform.position ;
				minRotation = maxRotation = transform.rotation ;
				
				radius = 0f ;
			} else {
				float ratio = ArcDegrees / 360f ;

				float circumference = CubeRadius.x / ratio ;
				radius = circumference / ( Mathf.PI * 2f ) ;
				
				// Find the center of the circle that the arc is on, which would be it's base position, the -Z axis.
				basePosition = transform.position + transform.rotation * Vector3.back * radius  ;

				minRotation = transform.rotation * Quaternion.AngleAxis( -ArcDegrees * 0.5f, Vector3.up ) ;
				maxRotation = transform.rotation * Quaternion.AngleAxis( ArcDegrees * 0.5f, Vector3.up ) ;
			}
		}

		public Quaternion GetRotation( float ratio ) {
			if ( SnapType != Type.Arc ) {
				return transform.rotation ;
			} else {
				return transform.rotation *  Quaternion.AngleAxis( Mathf.Lerp( -ArcDegrees * 0.5f, ArcDegrees * 0.5f, ratio ), Vector3.up )  ;
			}
		}

		public Quaternion GetRotation( float ratio, Vector3 requiredForward, float arcConstraint = 90f ) {
			if ( SnapType != Type.Arc ) {
				return transform.rotation ;
			} else {

				Quaternion targetRotation = transform.rotation * Quaternion.AngleAxis( Mathf.Lerp( -ArcDegrees * 0.5f, ArcDegrees * 0.5f, ratio ), Vector3.up )  ;

				Quaternion desiredRotation = Quaternion.RotateTowards( Quaternion.LookRotation( requiredForward ), targetRotation, arcConstraint ) ;

				if ( Quaternion.Angle( targetRotation, desiredRotation ) > 1f ) {
					return Quaternion.RotateTowards( transform.rotation, desiredRotation, ArcDegrees * 0.5f ) ;
				} else {
					return targetRotation ;
				}
			}
		}

		/// <summary>
		/// Constrains a direction to this edge if the edge is an arc, and frees it from local space to world if it isn't.
		/// </summary>
		/// <param name="direction"></param>
		/// <returns></returns>
		public Vector3 ConstrainDirection( Vector3 direction, Quaternion offsetRotation ) {
			if ( SnapType != Type.Arc ) {
				return offsetRotation * transform.forward ;
			}

			// Change the direction from global to local space.
			// Remove any vertical constraint.
			// Constrain the direction to the arc width.
			// Change it back to global space and return.
			direction = transform.InverseTransformDirection( Quaternion.Inverse( offsetRotation ) * direction ) ;
			direction.y = 0 ;
			direction = Vector3.RotateTowards( Vector3.forward, direction, ArcDegrees * 0.5f * Mathf.Deg2Rad, 100f ) ;
			return offsetRotation * transform.TransformDirection( direction ) ;
		}

		public Vector3 ConstrainDirection( Vector3 direction ) {
			return ConstrainDirection( direction, Quaternion.identity ) ;
		}

		/// <summary>
		/// Returns whether a direction is within the bounds of the arc.
		/// </summary>
		/// <param name="direction"></param>
		/// <param name="arc"></param>
		/// <returns></returns>
		public bool IsOtherArcWithinOurArc( Vector3 arcForward, float otherArcDegrees ) {
			float angle = Vector3.Angle( transform.forward, arcForward ) ;
			return angle < ( ArcDegrees + otherArcDegrees ) * 0.5f ;
		}

		/// <summary>
		/// Whether this edge can snap to the other.  Takes into account additional DeckStructureConstraintSockets properties.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public bool CanSnapTo( SnapEdge other ) {
			if ( other == null ) {
				return false ;
			}

			if ( IsSpace && other.IsSpace ) {
				return false ;
			}

			foreach ( var c in GetComponents<SnapEdgeValidator>() ) {
				if ( c.CanSnapTo( other ) == false ) {
					return false ;
				}
			}

			if ( CanBeRotated ) {
				return true ;
			}

			if ( SnapType == Type.Arc ) {
				return IsOtherArcWithinOurArc( -other.transform.forward, other.SnapType == Type.Arc ? other.ArcDegrees : 0f ) ;
			}

			return true ;
		}



		/// <summary>
		/// Retrieves the position that is desired to be used for the snapping calculation.
		/// </summary>
		/// <param name="target"></param>
		/// <returns> A position to be used in snapping calculations.</returns>
		public Vector3 GetSnapPoint( Vector3 target ) {
			return transform.position ;
		}

		private void OnDrawGizmos() {
			if ( CanBeEntrance == false ) {
				Gizmos.color = Color.red ;
			} else if ( CanBeExit == false ) {
				Gizmos.color = Color.yellow ;
			}
			
			if ( SnapType == Type.Arc ) {
				Vector3 arcPos ;
				Quaternion min, max ;
				float radius ;
				CalculateArc( out arcPos, out min, out max, out radius ) ;

				arcPos -= transform.up * CubeRadius.y ;
				for ( int j = 0 ; j < 3 ; ++j ) {

					for ( int i = 0 ; i < 20 ; ++i ) {
						float a = ( float )i / 20f ;
						float b = ( float )( i + 1 ) / 20f ;

						Quaternion origin = Quaternion.Lerp( min, max, a ) ;
						Quaternion target = Quaternion.Lerp( min, max, b ) ;

						Gizmos.DrawLine( arcPos + origin * Vector3.forward * radius, arcPos + target * Vector3.forward * radius ) ;
					}

					Gizmos.DrawRay( arcPos + min * Vector3.forward * radius, min * Vector3.forward ) ;
					Gizmos.DrawRay( arcPos + transform.forward * radius, transform.forward ) ;
					Gizmos.DrawRay( arcPos + max * Vector3.forward * radius, max * Vector3.forward ) ;
					
					arcPos += transform.up * CubeRadius.y ;
				}
			} else {
				Gizmos.matrix = transform.localToWorldMatrix ;
				Gizmos.DrawWireCube( Vector3.zero, CubeRadius * 2f ) ;

				Gizmos.DrawRay( new Vector3( CubeRadius.x,  0f,             CubeRadius.z ),   Vector3.forward ) ;
				Gizmos.DrawRay( new Vector3( -CubeRadius.x, 0f,             CubeRadius.z ),   Vector3.forward ) ;
				Gizmos.DrawRay( new Vector3( 0f,            CubeRadius.y,   CubeRadius.z ),   Vector3.forward ) ;
				Gizmos.DrawRay( new Vector3( 0f,            -CubeRadius.y,  CubeRadius.z ),   Vector3.forward ) ;
				Gizmos.DrawRay( new Vector3( CubeRadius.x,  CubeRadius.y,   CubeRadius.z ),   Vector3.forward ) ;
				Gizmos.DrawRay( new Vector3( CubeRadius.x,  -CubeRadius.y,  CubeRadius.z ),   Vector3.forward ) ;
				Gizmos.DrawRay( new Vector3( -CubeRadius.x, CubeRadius.y,   CubeRadius.z ),   Vector3.forward ) ;
				Gizmos.DrawRay( new Vector3( -CubeRadius.x, -CubeRadius.y,  CubeRadius.z ),   Vector3.forward ) ;
			}
		}
	}

	public abstract class SnapEdgeValidator : Element {

		/// <summary>
		/// Return false if We cannot snap to the other.
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		public abstract bool CanSnapTo( SnapEdge other ) ;

	}
}
