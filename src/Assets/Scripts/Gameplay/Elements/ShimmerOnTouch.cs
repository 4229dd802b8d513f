using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Global;

using UnityEngine;

/// <summary>
/// This element lets you spawn a "shimmer" when the player walks into it, and deactivate itself afterwards.
/// It allows the player to collect collectibles via contact, which is different from the normal placed shimmer.
/// </summary>
public class ShimmerOnTouch : TriggerOnPlayerCollision, IGrantShimmers
{
	public GameObject ToDisableWhenAllCollected;
	public int ShimmerCount = 1;

	public int ShimmerSpawnCount
	{
		get { return ShimmerCount; }
	}

	public int SpecialSpawnCount
	{
		get { return 0; }
	}
	
	protected override void OnPlayerEnter(PlayerController player)
	{
		if (Game.ActiveMode is NormalModeController)
		{
			if (ShimmerCount > 0)
			{
				var spawned = PrefabManager.Instance.CreateObject(PrefabManager.PrefabType.CollectableStar, transform.position);
				if (spawned != null)
				{
					player.TriggerOther(spawned.transform, null, Vector3.zero, true, Vector3.zero);
				}

				ShimmerCount--;
				if (ShimmerCount <= 0)
				{
					GroupActivationMember.Remove(this);

					// Disable our beam, if we had one.
					if (ToDisableWhenAllCollected != null)
					{
						ToDisableWhenAllCollected.SetActive(false);
					}
				}
			}
		}
	}
}
