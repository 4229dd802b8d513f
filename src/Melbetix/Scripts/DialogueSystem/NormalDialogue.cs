/*
 * Dialogue asset that returns its default line only when AreAllPrerequisitesComplete accepts the
 * requirement list, and an empty string otherwise.
 */
using System.Collections.Generic;
using Melbetix.SuperLucky.Gameplay.GameProgress;
using UnityEngine;

namespace Melbetix.SuperLucky.DialogueSystem
{
	[System.Serializable]
	[CreateAssetMenu]
	public class NormalDialogue : Dialogue
	{
		public List<GameProgressRequirement> DialogueRequirements = new List<GameProgressRequirement>();

		public string GetCurrentDialogue()
		{
			if (GameProgressRequirement.AreAllPrerequisitesComplete(DialogueRequirements))
			{
				return DefaultDialogueLine;
			}
			return string.Empty;
		}
	}
}
