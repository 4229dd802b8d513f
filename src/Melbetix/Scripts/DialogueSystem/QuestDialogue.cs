/*
 * Dialogue asset that holds one line for each quest stage and returns the line matching a given
 * progress value.
 */
using UnityEngine;

using Melbetix.SuperLucky.QuestSystem;
using Melbetix.SuperLucky.Gameplay.GameProgress;

namespace Melbetix.SuperLucky.DialogueSystem
{
	[System.Serializable]
	[CreateAssetMenu]
	public class QuestDialogue : Dialogue
	{
		public string QuestLineIntro = string.Empty;
		public string QuestLineInProgress = string.Empty;
		public string QuestLineCompleted = string.Empty;
		public string QuestLineAfterCompleted = string.Empty;

		public string GetCurrentDialogue(QuestInfo.QuestProgressInfo progress)
		{
			// NotStarted gives the intro line, InProgress the in-progress line, Satisfied the
			// completed line and Completed the after-completion line. Satisfied and Completed are
			// therefore separate stages.
			switch (progress)
			{
				case QuestInfo.QuestProgressInfo.NotStarted:
					return QuestLineIntro;

				case QuestInfo.QuestProgressInfo.InProgress:
					return QuestLineInProgress;

				case QuestInfo.QuestProgressInfo.Satisfied:
					return QuestLineCompleted;

				case QuestInfo.QuestProgressInfo.Completed:
					return QuestLineAfterCompleted;
			}

			// Any progress value outside these four cases yields an empty string.
			return string.Empty;
		}
	}
}
