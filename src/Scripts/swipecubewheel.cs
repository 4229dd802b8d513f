/*
 * Plays the attached Animation at start; isRunning becomes true from the first Update.
 */
using UnityEngine;

public class swipecubewheel : MonoBehaviour
{
	private bool isRunning;

	private void Start()
	{
		this.isRunning = false;
		base.GetComponent<Animation>().Play();
	}

	private void Update()
	{
		this.isRunning = true;
	}

	private void wheelTestMessage()
	{
		Debug.Log("I'm losing my mind!");
	}
}
