/*
 * Collectible piece that marks itself collected, grants CollectScore, passes itself to the
 * PuzzleElement looked up by PuzzleID, and plays CollectSound at its position. Collection is
 * skipped unless both IDs are set and the puzzle is found. By default, destroying the piece
 * collects it.
 */
using UnityEngine;

public class PuzzlePiece : MonoBehaviour
{
	public string PuzzleID;
	public string ID;
	public int CollectScore;
	public string CollectSound;
	public bool CollectOnDestroy = true;

	PuzzleElement _puzzle;

	public bool IsCollected { get; private set; }
	public PuzzleElement Puzzle { get { if ( _puzzle == null ) _puzzle = PuzzleElement.Get( PuzzleID ); return _puzzle; } }

	public void Collect()
	{
		if ( !IsCollected && !string.IsNullOrEmpty(PuzzleID) && !string.IsNullOrEmpty(ID) )
		{
			if (Puzzle != null)
			{
				// Set before the puzzle call, so any later Collect, including one from OnDestroy,
				// does nothing.
				IsCollected = true;

				if ( CollectScore > 0 )
				{
					Score.Grant( CollectScore, transform.position );
				}

				Vector3 pos = transform.position;

				Puzzle.CollectPiece( this );

				if ( !string.IsNullOrEmpty( this.CollectSound ) )
				{
					Melbetix.Unity.Audio.MelbetixAudio.PostEventAt( CollectSound, pos, null );
				}
			}
		}
	}

	void OnDestroy()
	{
		if ( CollectOnDestroy )
		{
			Collect();
		}
	}
}
