using System.Collections.Generic;
using UnityEngine;
using Melbetix.SuperLucky.Gameplay.GameProgress;

namespace Melbetix.SuperLucky.UnlockTracking
{
	/// <summary>
	/// The basic scriptable object used to declare when an item is unlocked and what to tell the player when that happens.
	/// </summary>
	[CreateAssetMenu]
	public class Unlockable : ScriptableObject
	{
		[Tooltip("List of requirements needed to unlock this item")]
		public List<GameProgressRequirement> UnlockRequirements;

		[Tooltip("String to show immediately when this item is unlocked (with unlock effects). Played on the character in the current world when the item is unlocked")]
		public string UnlockString;
		
		public bool AreUnlockRequirementsComplete()
		{
			return GameProgressRequirement.AreAllPrerequisitesComplete(UnlockRequirements);
		}
	}
}
