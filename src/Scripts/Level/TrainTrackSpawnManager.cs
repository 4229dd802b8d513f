/*
 * Keeps a looping track under the player: all pieces move at one shared speed, and whenever the
 * tracked trailing piece passes the despawn point on X, it is moved one piece length behind the
 * leading piece. Both indices step down through the list and wrap around.
 */
using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Platforms
{
	public class TrainTrackSpawnManager : MonoBehaviour
	{	
		[SerializeField]
		public List<TrackPiece> TrackPieces;

		[SerializeField]
		public Transform TrackParent;
	
		[SerializeField] 
	    public Transform TrackDespawnLocation;
	
	    [SerializeField] 
	    public Transform PlayerStartPoint;

		[SerializeField]
		public float TrackPieceLength = 1f;
	
	    [SerializeField]
		public float MovementSpeed = 1f;
	
		private int _lastTrackPieceIndex;
		private int _firstTrackPieceIndex;
	
		private IEnumerator Start ()
		{
		    yield return null; // the player initializes in the first frame

		    for (int i = 0; i < TrackPieces.Count; i++)
		    {
		        TrackPieces[i].MovementSpeed = MovementSpeed;
		    }

		    if (TrackParent != null && PlayerStartPoint != null)
		    {
		        // Moves the track so PlayerStartPoint lines up with the player on X while keeping
		        // its offset from the parent; y and z become zero.
		        var diff = PlayerStartPoint.position.x - TrackParent.position.x;
		        TrackParent.position = new Vector3(PlayerController.Instance.transform.position.x - diff, 0, 0);
		    }

		    _firstTrackPieceIndex = 0;
		    _lastTrackPieceIndex = TrackPieces.Count - 1;
		}

		void Update ()
		{
		    transform.position = new Vector3(PlayerController.Instance.transform.position.x, transform.position.y, transform.position.z);

		    var trackPiece = TrackPieces[_lastTrackPieceIndex];

		    if (trackPiece.transform.position.x > TrackDespawnLocation.position.x)
		    {

		            var spawnLoc = TrackPieces[_firstTrackPieceIndex].transform.position - new Vector3(TrackPieceLength, 0, 0);

		           	trackPiece.transform.position = spawnLoc;

		           	// With 3 pieces, the last index goes 2→1→0→2, and the first index takes the
		           	// old last index each time.
		           	_firstTrackPieceIndex = _lastTrackPieceIndex;

		    	    if (--_lastTrackPieceIndex < 0)
				        {
				            _lastTrackPieceIndex = TrackPieces.Count - 1;
				        }
		    }
		}
	}
}
