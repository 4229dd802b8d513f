/*
 * Ends an arena round once enough tracked NPCs are gone. NPCs join the tracked list when they
 * enter the trigger collider or are reported through NotifySpawn, and the first one added starts
 * the round. Each frame, Update removes entries that are null, not alive or, optionally, inactive,
 * and counts each as a death. When the count reaches DeathTicker, CompletionTrigger is sent
 * through HelperFunctions.DelayAction with DelayBeforeCompletionTrigger.
 */
using System.Collections.Generic;
using UnityEngine;
using Melbetix.Unity.Events;
using Melbetix.SuperLucky.EditorHelpers;

namespace Melbetix.SuperLucky.Triggerable
{
	using Debug = UnityEngine.Debug;
	public class ArenaTrigger : MonoBehaviour
	{
		public float DelayBeforeCompletionTrigger;

		[SharedTrigger(VisualLinkType.Trigger, true)]
		public string CompletionTrigger;

		private int _deathCount;
		private int _spawnCount;

		private bool _hasArenaRoundBegun;

		[SerializeField]
		private bool _isRepeating; 

		/// <summary>
		/// Removals needed to end a round; with the default 8, the eighth tracked NPC removed
		/// triggers completion.
		/// </summary>
		public int DeathTicker = 8;

		private List<NPCElement> _enemiesActive = new List<NPCElement>();

		[Tooltip("Should the arena count disabled enemies as dead")]
		[SerializeField]
		private bool _markNPCDeadIfDisabled = true;

		private void OnTriggerEnter(Collider other)
		{
			if (other.name.Contains("BuzzKill"))
			{
				Debug.Log("BrunozeBees");
			}
			TryAddSpawn(other.gameObject);
		}

		private void Update()
		{
			if(!_hasArenaRoundBegun)
			{
				return;
			}

            // Iterates backwards so RemoveAt does not skip the element that follows a removed one.
            for (int i = _enemiesActive.Count - 1; i >= 0; i--)
			{
				if(_enemiesActive[i] == null || !_enemiesActive[i].IsAlive || _markNPCDeadIfDisabled && (!_enemiesActive[i].gameObject.activeSelf || !_enemiesActive[i].gameObject.activeInHierarchy))
				{
					_enemiesActive.RemoveAt(i);
					_deathCount++;
				}
				
			}
			if(_deathCount >= DeathTicker)
			{
				TryEndRound();
			}
		}

		private void TryEndRound()
		{
			// Clearing the flag first stops Update from ending the round again every frame while
			// the delayed trigger is pending.
			_hasArenaRoundBegun = false;
			HelperFunctions.DelayAction(this, () => SharedTrigger.Send(this, CompletionTrigger, this.gameObject, ClockworkTriggerType.Manual), DelayBeforeCompletionTrigger);

			// Non-repeating arenas keep their counts, so once DeathTicker is reached TryAddSpawn
			// can never start another round.
			if(_isRepeating)
			{
				_deathCount = 0;
				_spawnCount = 0;
			}
		}

		public void NotifySpawn(GameObject objectToSpawn)
		{
			TryAddSpawn(objectToSpawn);
		}

		private void TryAddSpawn(GameObject spawned)
		{
			NPCElement npc = spawned.GetComponent<NPCElement>();

			// An NPC already in the list is ignored, so one entering the trigger twice is tracked
			// and counted only once.
			if (npc == null || npc.gameObject == null || _enemiesActive.Contains(npc))
			{
				return;
			}

			_enemiesActive.Add(npc);
			_spawnCount++;
			if (!_hasArenaRoundBegun && (_isRepeating || _deathCount < DeathTicker))
			{
				_hasArenaRoundBegun = true;
			}
		}

		private void OnDrawGizmos()
		{
			VisualLinkManager.DrawOutputTrigger(CompletionTrigger, this);
		}
	}
}
