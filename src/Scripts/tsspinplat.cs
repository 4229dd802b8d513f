/*
 * Rotates objectToRotate by DegreesToRotate about the world up axis whenever a
 * SwipeInteractionEvent arrives. It spreads the turn over moveTime seconds in a coroutine and
 * ignores swipes while a rotation is running.
 */
using Melbetix.SuperLucky.Interactions;
using System.Collections;
using UnityEngine;

public class tsspinplat : Element
{
	public GameObject objectToRotate;
	public Vector3 vectorDegreesToRotate = new Vector3(0f, 90f, 0f);
	public float DegreesToRotate = 90f;
	private bool isRotating;
	public float moveTime = 10f;

	private void Start()
	{
		Events.RegisterEventHandler<SwipeInteractionEvent>(this.OnSwipeInteraction);
	}

	private void Update()
	{
	}

	private void OnDisable()
	{
		// Clears the flag so swipes are not ignored forever after the component is disabled
		// partway through a turn.
		this.isRotating = false;
	}

	private void OnSwipeInteraction(SwipeInteractionEvent e)
	{
		if (this.isRotating)
		{
			return;
		}
		Debug.Log("Rotated");
		this.isRotating = true;
		base.StartCoroutine(this.RotateMe(Vector3.up * this.DegreesToRotate, this.moveTime));
	}

	private IEnumerator RotateMe(Vector3 byAngles, float inTime)
	{
		Quaternion fromAngle = this.objectToRotate.transform.rotation;
		// The target is the current Euler angles plus the offset, so each swipe adds another turn,
		// for example 90, then 180.
		Quaternion toAngle = Quaternion.Euler(this.objectToRotate.transform.eulerAngles + byAngles);
		Debug.Log("Rotating from: " + fromAngle);
		Debug.Log("Rotating to: " + toAngle);
		// t grows by deltaTime / inTime. With moveTime 10, t is about 0.5 after 5 seconds, which
		// is 45 of 90 degrees. The last rotation applied is the one from the step just before t
		// reaches 1.
		for (float t = 0f; t < 1f; t += Time.deltaTime / inTime)
		{
			Debug.Log("Inside the for loop!");
			this.objectToRotate.transform.rotation = Quaternion.Lerp(fromAngle, toAngle, t);
			yield return null;
		}
		this.isRotating = false;
	}
}
