/*
 * Switches on the player's perch-point scanning while they are inside this trigger, and switches
 * it off when they leave.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Platforms
{
	public class PlayerPerchPointEntry : TriggerOnPlayerTrigger
	{
		protected override void OnPlayerEnter(PlayerController player)
		{
			player.ScanForPerchPoints = true;
		}
		
		protected override void OnPlayerExit(PlayerController player)
		{
			player.ScanForPerchPoints = false;
		}
	}
}
