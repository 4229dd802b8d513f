/*
 * Abstract base asset for dialogue types. It holds one default line that starts empty and is
 * hidden from the inspector.
 */
using Melbetix.SuperLucky.Gameplay.GameProgress;
using UnityEngine;

namespace Melbetix.SuperLucky.DialogueSystem
{
	[System.Serializable]
	public abstract class Dialogue : ScriptableObject
	{
		[HideInInspector]
		public string DefaultDialogueLine = string.Empty;
	}
}
