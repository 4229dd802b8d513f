/*
 * Defines a quest asset that bundles an icon, dialogue, a required item and count, progress
 * prerequisites, and an achievement to unlock.
 */
using System.Collections.Generic;
using Melbetix.SuperLucky.Achievements;
using Melbetix.SuperLucky.DialogueSystem;
using Melbetix.SuperLucky.Gameplay.GameProgress;
using UnityEngine;
using UnityEngine.Serialization;

namespace Melbetix.SuperLucky.QuestSystem
{
	[CreateAssetMenu]
	public class Quest : ScriptableObject
	{
		public Quest(QuestItem questItem, int numQuestItemsRequired)
		{
			this.QuestItem = questItem;
			this.NumQuestItemsRequired = numQuestItemsRequired;
		}

		public Sprite QuestIcon;

		public QuestDialogue Dialogue;

		public QuestItem QuestItem;

		/// <summary>
		/// Defaults to one item when an asset sets no count.
		/// </summary>
		public int NumQuestItemsRequired = 1;

		/// <summary>
		/// Lets data serialized under the old field name QuestRequirements still load into this
		/// list.
		/// </summary>
		[FormerlySerializedAs("QuestRequirements")]
		public List<GameProgressRequirement> QuestPrerequisites = new List<GameProgressRequirement>();

		public AchievementTable.Achievements AchievementToUnlock;
	}
}
