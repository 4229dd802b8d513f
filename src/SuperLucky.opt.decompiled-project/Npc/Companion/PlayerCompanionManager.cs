/*
 * Tracks the player's active companions and gives each joining companion the first free anchor
 * object from a shared pool. When the companion leaves, its anchor goes back to the end of that
 * pool.
 */
using System.Collections.Generic;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Npc.Companion
{

public class PlayerCompanionManager : MonoBehaviour
{
	private List<CompanionElement> _activeCompanions = new List<CompanionElement>();

	public int MaxCompanions;

	[Tooltip("There need to be at least MaxCompanion anchors assigned in inspector")]
	public List<GameObject> CompanionAnchorList = new List<GameObject>();

	public bool DoesCompanionNeedReticle()
	{
		// Returns true as soon as any active companion uses the reticle, and false when there are
		// no companions.
		for (int i = 0; i < _activeCompanions.Count; i++)
		{
			if (_activeCompanions[i].UsesReticle)
			{
				return true;
			}
		}
		return false;
	}

	public void AddCompanion(CompanionElement companion)
	{
		// A companion is ignored without any signal when the limit is reached or no anchors
		// remain.
		if (_activeCompanions.Count < MaxCompanions && CompanionAnchorList.Count != 0)
		{
			GameObject companionAnchor = CompanionAnchorList[0];
			CompanionAnchorList.RemoveAt(0);
			companion.CompanionAnchor = companionAnchor;
			_activeCompanions.Add(companion);
			if (companion.NeedsReticleStateUpdates)
			{
				companion.ReticleState = PlayerController.Instance.ReticleState;
			}
			if (companion.gameObject.GetComponent<CompanionElement>().OnJoinedPlayer != null)
			{
				companion.OnJoinedPlayer.Invoke();
			}
		}
	}

	public void RemoveCompanion(CompanionElement companion)
	{
		if (_activeCompanions.Remove(companion))
		{
			// Freed anchors go to the end of the pool: with the pool at [A,B,C], a join takes A
			// and leaves [B,C], a removal gives [B,C,A], and the next join gets B.
			CompanionAnchorList.Add(companion.CompanionAnchor);
			// Only companions that were in the list are changed, so removing one twice does not
			// add its anchor to the pool twice.
			companion.CompanionAnchor = companion.gameObject;
		}
	}
}
}
