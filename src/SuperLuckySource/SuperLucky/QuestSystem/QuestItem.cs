/*
 * Defines an empty asset type; attachments copy an instance's name as their tag.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.QuestSystem
{
	[CreateAssetMenu]
	public class QuestItem : ScriptableObject
	{
	}
}
