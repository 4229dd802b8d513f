/*
 * Keeps a static registry of enabled perch components so that callers can pick a random unoccupied
 * one. Components join in OnEnable and leave in OnDisable, and each lookup first drops entries
 * whose objects were destroyed. Occupy and Vacate only set the Occupant reference, so claiming a
 * returned perch is up to the caller.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnlinkedBirdPerchPosition : MonoBehaviour
{
	/// <summary>
	/// This list is shared by every instance and is kept in enable order.
	/// </summary>
	static List<UnlinkedBirdPerchPosition> _perchPositions = new List<UnlinkedBirdPerchPosition>();

	public Transform Occupant { get; private set; }

	public bool IsVacant { get { return this.Occupant == null; } }

	public static UnlinkedBirdPerchPosition Create (Vector3 position)
	{
		// Passing the component type here adds it during construction, so it registers itself
		// through OnEnable.
		GameObject position_go = new GameObject("Dynamic Perch Position", typeof (UnlinkedBirdPerchPosition));
		position_go.transform.position = position;

		return position_go.GetComponent<UnlinkedBirdPerchPosition> ();
	}


	private static void RemoveMissing ()
	{
		// The loop walks backwards so that RemoveAt does not shift entries that are still
		// unchecked. Unity's == null is true for destroyed objects.
		for (int i = UnlinkedBirdPerchPosition._perchPositions.Count - 1; i >= 0; i--)
		{
			if (UnlinkedBirdPerchPosition._perchPositions[i] == null) 
			{
				UnlinkedBirdPerchPosition._perchPositions.RemoveAt(i);
			}
		}
	}

	public static UnlinkedBirdPerchPosition GetAvailablePosition(UnlinkedBirdPerchPosition toIgnore = null)
	{
		RemoveMissing ();

		List<UnlinkedBirdPerchPosition> availablePositions = new List<UnlinkedBirdPerchPosition> ();

		for (int i = 0; i < UnlinkedBirdPerchPosition._perchPositions.Count; i++)
		{
			UnlinkedBirdPerchPosition position = UnlinkedBirdPerchPosition._perchPositions[i];

			// A vacant toIgnore is still skipped, so a caller can ask for a perch other than a
			// given one.
			if (position != toIgnore && position.IsVacant)
			{
				availablePositions.Add (UnlinkedBirdPerchPosition._perchPositions[i]);
			}
		}

		if (availablePositions.Count > 0)
		{
			return HelperFunctions.RandomSample (availablePositions);
		}
		else
		{
			// This returns null when every registered perch is taken or ignored.
			return null;
		}
	}

	public void Occupy (Transform newOccupant)
	{
		this.Occupant = newOccupant;
	}

	public void Vacate ()
	{
		this.Occupant = null;
	}

	private void OnEnable ()
	{
		UnlinkedBirdPerchPosition._perchPositions.Add (this);
	}
	
	private void OnDisable ()
	{
		UnlinkedBirdPerchPosition._perchPositions.Remove (this);
	}
}
