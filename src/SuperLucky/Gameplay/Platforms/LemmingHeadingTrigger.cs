/*
 * Holds a list of heading transforms and returns the one whose forward axis best matches a given
 * direction, picked by the largest dot product. Null entries are skipped both in the lookup and in
 * the editor gizmos, which draw each heading's forward ray in red and its backward ray in blue.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Platforms
{
	public class LemmingHeadingTrigger : MonoBehaviour
	{
		[SerializeField] private List<Transform> _facingDirections = new List<Transform>();
    
		/// <summary>
		/// Returns null when the list has no non-null entries. With unit vectors, a heading
		/// pointing along the direction scores 1 and one pointing the opposite way scores -1. On a
		/// tie the earlier entry is kept because the comparison is strict.
		/// </summary>
		public Transform GetClosestHeading(Vector3 direction)
		{
			Transform toReturn = null;
			float closestDot = -1.0f;

			for (int i = 0; i < _facingDirections.Count; ++i)
			{
				Transform trans = _facingDirections[i];

				if (trans == null)
				{
					continue;
				}

				float dot = Vector3.Dot(trans.forward, direction);

				// The null check makes the first valid entry win even when its dot is -1 or lower,
				// which can happen when direction is not unit length.
				if (toReturn == null || dot > closestDot)
				{
					toReturn = trans;
					closestDot = dot;
				}
			}

			return toReturn;
		}

		private void OnDrawGizmos()
		{
			for (int i = 0; i < _facingDirections.Count; ++i)
			{
				Transform trans = _facingDirections[i];

				if (trans == null)
				{
					continue;
				}

				Vector3 pos = trans.position;
				Vector3 forward = trans.forward;
			
				Gizmos.color = Color.red;
				Gizmos.DrawRay(pos, forward);
			
				Gizmos.color = Color.blue;
				Gizmos.DrawRay(pos, -forward);
			}
		}
	}
}
