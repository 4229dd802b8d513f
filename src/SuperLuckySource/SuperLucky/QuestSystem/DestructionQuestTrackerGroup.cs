/*
 * Declares an empty MonoBehaviour component with no fields or behavior of its own.
 */
using Melbetix.SuperLucky.DialogueSystem;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Records;
using UnityEngine;

namespace Melbetix.SuperLucky.QuestSystem
{
	public class DestructionQuestTrackerGroup : MonoBehaviour
	{
	}
}
