/*
 * A ScriptableObject asset that keeps dialogues newest first and returns the first non-empty line
 * any NormalDialogue entry currently gives.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.DialogueSystem
{
	[System.Serializable]
	[CreateAssetMenu]
	public class DialogueStack : ScriptableObject
	{
		public List<Dialogue> Dialogues = new List<Dialogue>();

		public void AddDialogue(Dialogue dialogue)
		{
			// Inserting at index 0 means the newest dialogue is checked first by EvaluateStack.
			Dialogues.Insert(0, dialogue);
		}

		public string EvaluateStack()
		{
			string result = string.Empty;

			foreach (var dialogue in Dialogues)
			{
				var normalDialogue = dialogue as NormalDialogue;
				if (normalDialogue == null)
				{
					continue;
				}
				result = normalDialogue.GetCurrentDialogue();

				if (!string.IsNullOrEmpty(result))
				{
					break;
				}
			}
			// Empty when no NormalDialogue yields text, including for an empty list.
			return result;
		}
	}
}
