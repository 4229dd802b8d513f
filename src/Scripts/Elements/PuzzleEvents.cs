/*
 * Read-only event payloads: one carries a puzzle and a piece string, the other carries the
 * completed puzzle.
 */
using UnityEngine;

public class PuzzlePieceCollectedEvent
{
	public PuzzlePieceCollectedEvent( PuzzleElement puzzle, string piece )
	{
		Puzzle = puzzle;
		Piece = piece;
	}

	public PuzzleElement Puzzle { get; private set; }

	public string Piece { get; private set; }
}

public class PuzzleCompletedEvent
{
	public PuzzleCompletedEvent( PuzzleElement puzzle )
	{
		Puzzle = puzzle;		
	}

	public PuzzleElement Puzzle { get; private set; }
}
