/*
 * Moves an object between up to three marker positions when TogglePosition or TogglePosition2 is
 * called. Each call glides it over MoveTime seconds to the next stop chosen by currentPosition. On
 * arrival it chains straight into a second coroutine that drives it back to StartLocation at
 * MoveSpeed units per second. Both coroutines share currentPosition, nextPosition, isMoving and
 * isResetting, and the return trip sets currentPosition back to 0.
 */
using System.Collections;
using UnityEngine;

public class swipecubetarget : MonoBehaviour
{
	public GameObject StartLocation;
	public GameObject location1;
	public GameObject location2;
	public GameObject location3;
	public int NumberOfStops;
	public swipecube callingTrigger;
	private Transform startMarker;
	private Transform endMarker1;
	private Transform endMarker2;
	private Transform endMarker3;
	private Vector3 location1vec3;
	private Vector3 location2vec3;
	private Vector3 location3vec3;
	/// <summary>
	/// Index of the stop the object is at: 0 for the start, 1 to 3 for the locations. Each toggle
	/// call reads it to pick the next target.
	/// </summary>
	private int currentPosition;
	private int nextPosition;
	private bool isMoving;
	private bool isResetting;
	public float MoveSpeed;
	public float MoveTime;
	private float startTime;
	private Vector3 originalLocation;
	private IEnumerator coroutine;
	private Melbetix.SuperLucky.Triggerable.LuckySharedTriggerable triggerableScript;
	private bool canTrigger;

	private void Start()
	{
		// location1 and StartLocation are read with no null check, so both must be assigned;
		// location2 and location3 are optional.
		originalLocation = StartLocation.transform.position;
		location1vec3 = location1.transform.position;
		if (location2 != null)
		{
			location2vec3 = location2.transform.position;
			endMarker2 = location2.transform;
		}
		if (location3 != null)
		{
			location3vec3 = location3.transform.position;
			endMarker3 = location3.transform;
		}
		currentPosition = 0;
		nextPosition = 0;
		isMoving = false;
		startMarker = base.transform;
		endMarker1 = location1.transform;
		startTime = Time.time;
		base.transform.position = StartLocation.transform.position;
	}

	private void Update()
	{
	}

	/// <summary>
	/// Covers stops 0 and 1 only; TogglePosition2 adds the step to location3. Any other
	/// currentPosition does nothing.
	/// </summary>
	public void TogglePosition()
	{
		switch (currentPosition)
		{
			case 0:
				Debug.Log("Moving to position 1");
				currentPosition = 0;
				nextPosition = 1;
				// currentPosition keeps its old value until the move ends; MoveOverSeconds then
				// copies nextPosition into it.
				coroutine = MoveOverSeconds(this, location1vec3, MoveTime);
				StartCoroutine(coroutine);
				break;

			case 1:
				Debug.Log("Moving to position 2");
				currentPosition = 1;
				nextPosition = 2;
				coroutine = MoveOverSeconds(this, location2vec3, MoveTime);
				StartCoroutine(coroutine);
				break;
		}
	}

	public void TogglePosition2()
	{
		switch (currentPosition)
		{
			case 0:
				Debug.Log("Moving to position 1");
				currentPosition = 0;
				nextPosition = 1;
				coroutine = MoveOverSeconds(this, location1vec3, MoveTime);
				StartCoroutine(coroutine);
				break;

			case 1:
				Debug.Log("Moving to position 2");
				currentPosition = 1;
				nextPosition = 2;
				coroutine = MoveOverSeconds(this, location2vec3, MoveTime);
				StartCoroutine(coroutine);
				break;

			case 2:
				Debug.Log("Moving to position 3");
				currentPosition = 2;
				nextPosition = 3;
				coroutine = MoveOverSeconds(this, location3vec3, MoveTime);
				StartCoroutine(coroutine);
				break;
		}
	}

	private IEnumerator MoveOverSeconds(swipecubetarget objectToMove, Vector3 end, float seconds)
	{
		isMoving = true;
		Debug.Log("Moving");
		float elapsedTime = 0f;
		Vector3 startingPos = objectToMove.transform.position;
		while (elapsedTime < seconds)
		{
			// Linear interpolation over time: with MoveTime 2, after 1 second elapsedTime /
			// seconds is 0.5, so the object is halfway.
			objectToMove.transform.position = Vector3.Lerp(startingPos, end, elapsedTime / seconds);
			elapsedTime += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		// Snaps exactly onto the target, because the loop stops before the fraction reaches 1.
		objectToMove.transform.position = end;
		currentPosition = nextPosition;
		Debug.Log("CurrentPosition = " + currentPosition + " Next Position = " + nextPosition);
		isMoving = false;
		Debug.Log("Stopped Moving");
		// The return trip starts right after arrival, so each stop is reached only for a moment
		// before the object heads back to originalLocation.
		coroutine = MoveOverSpeed(this, originalLocation, MoveSpeed);
		StartCoroutine(coroutine);
	}

	private IEnumerator MoveOverSpeed(swipecubetarget objectToMove, Vector3 end, float speed)
	{
		isResetting = true;
		Debug.Log("Resetting to original location");
		// The outer loop runs once: isResetting is cleared after the inner loop reaches the end.
		while ((isMoving != true) && (isResetting == true))
		{
			while (objectToMove.transform.position != end)
			{
				// MoveTowards never overshoots, so the position lands on end and the inner loop
				// exits. Unity's Vector3 equality allows a tiny tolerance.
				objectToMove.transform.position = Vector3.MoveTowards(objectToMove.transform.position, end, speed * Time.deltaTime);
				if (objectToMove.transform.position == end)
				{
					// Reaching the start resets currentPosition to 0, so the next toggle again
					// heads for location 1.
					currentPosition = 0;
					Debug.Log("Resetting - Back at start position. CurrentPosition = " + currentPosition);
				}
				else if (objectToMove.transform.position == location1vec3)
				{
					currentPosition = 1;
					Debug.Log("Resetting - Reached position 1. CurrentPosition = " + currentPosition);
				}
				else if (objectToMove.transform.position == location2vec3)
				{
					currentPosition = 2;
					Debug.Log("Resetting - Reached position 2. CurrentPosition = " + currentPosition);
				}
				yield return new WaitForEndOfFrame();
			}
			isResetting = false;
		}
	}
}
