using System.Collections.Generic;
using Melbetix.SuperLucky.Gameplay.GameProgress;
using Melbetix.SuperLucky.QuestSystem;
using UnityEngine;

namespace Melbetix.SuperLucky.DialogueSystem
{
	// Quests an NPC can talk about, most important first; the top one whose prerequisites are met is presented.
	[System.Serializable]
	[CreateAssetMenu]
	public class QuestStack : ScriptableObject
	{
		// A quest as the text bubble presents it: its dialogue line for the quest's current progress.
		public class QuestPresentation
		{
			public Quest Quest;
			public QuestInfo Info;

			public string GetCurrentDialogue()
			{
				return Quest.Dialogue != null ? Quest.Dialogue.GetCurrentDialogue(Info.Progress) : string.Empty;
			}
		}

		public List<Quest> Quests = new List<Quest>();

		public QuestPresentation GetTopValidQuest()
		{
			foreach (var quest in Quests)
			{
				if (quest == null || !GameProgressRequirement.AreAllPrerequisitesComplete(quest.QuestPrerequisites))
					continue;
				var presentation = new QuestPresentation { Quest = quest, Info = QuestManager.Instance.GetQuest(quest.name) };
				if (!string.IsNullOrEmpty(presentation.GetCurrentDialogue()))
					return presentation;
			}
			return null;
		}
	}
}
