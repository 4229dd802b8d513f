/*
 * Sets Primed on a ball hit and clears it when a collider carrying a BallEventEmitter leaves this
 * trigger; SpawnObjectOnBallHitEvent reads Primed to decide whether to spawn.
 */
using UnityEngine;
using Melbetix.Events;

public class PrimeOnBallHitEvent : MonoBehaviour
{
	public bool Primed;

	// ----------------------------------
	// PRIVATE METHODS
	// ----------------------------------

	private void OnBallHitEvent(BallHitEvent e)
	{
		Primed = true;
	}

	private void OnTriggerExit(Collider other)
	{
		if (other.GetComponent<BallEventEmitter>() != null)
		{
			Primed = false;
		}
	}

	// ----------------------------------
	// MESSAGE REGISTRATION
	// ----------------------------------

	private void Start()
	{
		this.RegisterEventHandler<BallHitEvent>(OnBallHitEvent);
	}
}
