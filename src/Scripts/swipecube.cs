/*
 * Called from an animation event. It tells the target object to use its two-stop toggle when
 * NumberOfStops is 2, and its other toggle otherwise.
 */
using UnityEngine;

public class swipecube : MonoBehaviour
{
	public swipecubetarget targetObject;
	public int NumberOfStops;
	public GameObject location1;
	public GameObject location2;
	public GameObject location3;

	private void Start()
	{
	}

	private void Update()
	{
	}

	public void PrintMessage()
	{
		Debug.Log("I'm printing a message via the animation!");
		if (NumberOfStops == 2)
		{
			targetObject.TogglePosition2();
		}
		else
		{
			targetObject.TogglePosition();
		}
	}
}
