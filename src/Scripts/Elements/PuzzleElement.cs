/*
 * Keeps one static dictionary, shared by every instance, that maps a string ID to a PuzzleElement,
 * so puzzles and their GameObjects can be found by ID. Each puzzle also tracks which named pieces
 * it requires and which have been collected. Setting ID moves the element's dictionary entry to
 * the new key. Collecting a required piece sends a piece-collected event, and then a completed
 * event once the collected count reaches the required count.
 */
using UnityEngine;
using System.Collections.Generic;

public class PuzzleElement : Element 
{
	[SerializeField]
	private string _id;

	/// <summary>
	/// A later element with the same ID replaces the earlier entry here.
	/// </summary>
	static Dictionary<string,PuzzleElement> _puzzlesById = new Dictionary<string, PuzzleElement>();

	[SerializeField]
	private List<string> _requiredPieces = new List<string>();

	[SerializeField]
	private List<string> _collectedPieces = new List<string>();

	public string ID
	{
		get
		{
			return _id;
		}
		set
		{
			// The old key is removed before the new one is added, so a renamed element is not
			// found under both; null or empty IDs are never registered.
			if (_id != value)
			{	
				if ( !string.IsNullOrEmpty( _id ) )
				{
					_puzzlesById.Remove( _id );
				}

				_id = value;

				if ( !string.IsNullOrEmpty( _id ) )
				{
					_puzzlesById[_id] = this;
				}
			}
		}
	}

	public List<string> RequiredPieces { get { return _requiredPieces; } }
    public List<string> CollectedPieces { get { return _collectedPieces; } }
	/// <summary>
	/// Compares counts only, so with no required pieces this is true at once.
	/// </summary>
	public bool IsCompleted { get { return CollectedPieces.Count >= RequiredPieces.Count; } }

	public static void ApplyTo(GameObject targetObject, string newTag)
	{
		if (targetObject != null)
		{
			PuzzleElement puzzle = targetObject.EnsureComponent<PuzzleElement>();
			puzzle.ID = newTag;
		}
	}

	/// <summary>
	/// Helper for ApplyTo() on a component's GameObject
	/// </summary>
	public static void ApplyTo(Component targetComponent, string newTag)
	{
		if (targetComponent != null)
		{
			ApplyTo(targetComponent.gameObject, newTag);
		}
	}

	/// <summary>
	/// Returns the puzzle element given an ID
	/// </summary>
	public static PuzzleElement Get(string targetTag)
	{
		PuzzleElement puzzle;
		// A missing ID leaves puzzle null, and null is returned; a null tag makes the dictionary
		// throw.
		_puzzlesById.TryGetValue(targetTag, out puzzle);
		return puzzle;
	}

	/// <summary>
	/// Returns the GameObject for a given puzzle element ID
	/// </summary>
	public static GameObject GetObject(string targetTag)
	{
		PuzzleElement puzzle;
		_puzzlesById.TryGetValue(targetTag, out puzzle);
		if (puzzle != null)
		{
			return puzzle.gameObject;
		}
		else
		{
			return null;
		}
	}

	public void RequirePiece( string name )
	{
		if ( !string.IsNullOrEmpty( name ) && !RequiredPieces.Contains( name ) )
		{
			RequiredPieces.Add( name );
		}
	}

	public void CollectPiece( string name )
	{
		// Names must be required and not yet collected, so collecting the same piece twice sends
		// no second event.
		if ( !string.IsNullOrEmpty( name ) && !CollectedPieces.Contains( name ) && RequiredPieces.Contains( name ) )
		{	
			CollectedPieces.Add( name );
			Events.SendEvent( new PuzzlePieceCollectedEvent( this, name ) );

			// Checked after the add, so the collection that makes the counts equal sends the piece
			// event and then the completed event.
			if ( IsCompleted )
			{
				Events.SendEvent( new PuzzleCompletedEvent( this ) );
			}
		}
	}

	public void CollectPiece( PuzzlePiece piece )
	{
		if ( piece != null )
		{
			CollectPiece( piece.ID );
		}
	}

	void Awake()
	{
		// Writes _id directly rather than through the ID setter, using the GameObject's name as
		// the fallback key.
		if( string.IsNullOrEmpty(this._id))
		{
			this._id = this.name;
		}

		_puzzlesById[this._id] = this;
	}
}
