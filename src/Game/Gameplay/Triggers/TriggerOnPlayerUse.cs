/*
 * A base for pickup objects, with empty hooks that subclasses override to react when the player
 * uses, throws or drops this object. Start subscribes the hooks to PickupController events through
 * the LocalEvents component required on the same object. IsBeingHeld compares the player's
 * picked-up transform with this one, and gives false when there is no player.
 */
using Melbetix.Events;
using Melbetix.SuperLucky.Gameplay.Pickups;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Events;
using UnityEngine;

[RequireComponent(typeof(LocalEvents))]
public class TriggerOnPlayerUse : MonoBehaviour
{
	public bool IsBeingHeld
	{
		get
		{
			if (PlayerController.Instance != null)
			{
				return PlayerController.Instance.PickedUpObject == base.transform;
			}
			return false;
		}
	}

	protected virtual void OnPlayerUse(PickupController.UsedEvent useEvent)
	{
	}

	protected virtual void OnPlayerThrow(PickupController.ThrownEvent throwEvent)
	{
	}

	protected virtual void OnPlayerDrop(PickupController.DroppedEvent dropEvent)
	{
	}

	protected virtual void Start()
	{
		LocalEventsComponentExtensions.RegisterEventHandler<PickupController.UsedEvent>(this, OnPlayerUse, true);
		LocalEventsComponentExtensions.RegisterEventHandler<PickupController.ThrownEvent>(this, OnPlayerThrow, true);
		LocalEventsComponentExtensions.RegisterEventHandler<PickupController.DroppedEvent>(this, OnPlayerDrop, true);
	}
}
