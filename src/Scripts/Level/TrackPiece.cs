/*
 * Moves the object along world X each frame at MovementSpeed units per second.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Platforms
{
	public class TrackPiece : MonoBehaviour
	{	
		[SerializeField]
	    [Tooltip("This is the speed that the piece will move in the X direction.")]
        public float MovementSpeed = 1f;
	
		void Update ()
		{
			transform.position += new Vector3(Time.deltaTime * MovementSpeed, 0, 0);
		}
	}
}
