/*
 * Shows the use button while any collider is inside this trigger. During that time, each frame the
 * jump input is down adds a position lock on the player keyed to this cannon.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public class cannon : MonoBehaviour
{
	public GameObject UseButton;
	private bool insideTrigger;

	private void Start()
	{
	}

	private void Update()
	{
		if (PlayerController.Instance.Input.JumpDown && insideTrigger)
		{
			Debug.Log("A button pressed!");
			PlayerController.Instance.AddPositionLock(this);
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		// No tag or type check is made on the collider.
		Debug.Log("Object entered the trigger");
		insideTrigger = true;
		UseButton.SetActive(true);
	}

	private void OnTriggerStay(Collider other)
	{
	}

	private void OnTriggerExit(Collider other)
	{
		Debug.Log("Object exited the trigger");
		insideTrigger = false;
		UseButton.SetActive(false);
	}
}
