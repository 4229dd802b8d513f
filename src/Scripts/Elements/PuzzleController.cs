/*
 * Base class for puzzle scripts. Start registers handlers for piece-collected and puzzle-completed
 * events and forwards them to virtual hooks that subclasses override. Puzzle lazily caches the
 * PuzzleElement on this object.
 */
using UnityEngine;

public class PuzzleController : Element 
{
	private PuzzleElement _puzzle;

	public PuzzleElement Puzzle 
	{ 
		get
		{
			if (_puzzle == null) _puzzle = this.GetComponent<PuzzleElement>();
			return _puzzle; 
		}
	}

	protected virtual void OnPieceCollected( string name )
	{
	}

	protected virtual void OnPuzzleCompleted()
	{
	}

	private void OnPieceCollectedEvent( PuzzlePieceCollectedEvent e )
	{
		OnPieceCollected( e.Piece );
	}

	private void OnPuzzleCompletedEvent( PuzzleCompletedEvent e )
	{
		OnPuzzleCompleted();
	}

	/// <summary>
	/// Overrides must call this base method, or the hooks never fire.
	/// </summary>
	protected virtual void Start()
	{
		Events.RegisterEventHandler<PuzzlePieceCollectedEvent>( OnPieceCollectedEvent );
		Events.RegisterEventHandler<PuzzleCompletedEvent>( OnPuzzleCompletedEvent );
	}
}
