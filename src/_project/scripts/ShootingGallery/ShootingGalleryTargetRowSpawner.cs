/*
 * Spawns a row of target prefabs under this object when a shooting gallery round starts, and
 * destroys this object's children when the round ends or the minigame is over. Start looks up a
 * sibling RandomPrefabPool and subscribes to the three global events, and OnDestroy removes those
 * handlers. Each slot rolls against its own chance, so a round can fill any subset of slots. In
 * the editor, slot chances can be filled in from a curve, and gizmos draw the row.
 */
using System.Collections.Generic;
using Melbetix.SuperLucky.Utilities;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Minigames.ShootingGallery
{
	public class ShootingGalleryTargetRowSpawner : MonoBehaviour
	{
		/// <summary>
		/// Holds one slot's spawn chance, which can be edited in the inspector or written by
		/// OnValidate.
		/// </summary>
		[System.Serializable]
		public class TargetSlot
		{
			[SerializeField, Tooltip("The chance between [0,1] that a target will spawn at this slots location")]
			private float _percentageChance = 1f;

			public float PercentageChance
			{
				get
				{
					return _percentageChance;
				}
				set
				{
					_percentageChance = value;
				}
			}
		}

		[SerializeField, Tooltip("Used to specify how many target slots to generate and the percentage chance each slot has to spawn a target.")]
		private TargetSlot[] _targetSlots;

		[SerializeField, Tooltip("If true the percentage chance for each slot will be generated using the specified animation curve.")]
		private bool _useAnimCurve;

		/// <summary>
		/// Sampled only in OnValidate, and only while _useAnimCurve is set.
		/// </summary>
		[SerializeField]
		private AnimationCurve _percentageChanceAnimCurve;

		[SerializeField]
		private float _unitsBetweenEachTarget = 1f;

		private RandomPrefabPool _prefabPool;

		private void Start()
		{
			// If no pool is found, GetNewTarget returns null and no targets are spawned.
			_prefabPool = GetComponent<RandomPrefabPool>();
			if (_prefabPool == null)
			{
				global::Melbetix.Unity.Debug.DebugMelbetix.LogError("ShootingGalleryTargetRowSpawner[" + base.name + "] is missing a RandomPrefabPool.");
			}
			// Handlers are registered only when the event system exists, and OnDestroy removes
			// them under the same check.
			if (global::Melbetix.Unity.Events.GlobalEvents.HasInstance)
			{
				global::Melbetix.Unity.Events.GlobalEvents.Node.RegisterEventHandler<ShootingGalleryManager.RoundStartEvent>(OnRoundStartEvent);
				global::Melbetix.Unity.Events.GlobalEvents.Node.RegisterEventHandler<ShootingGalleryManager.RoundEndEvent>(OnRoundEndEvent);
				global::Melbetix.Unity.Events.GlobalEvents.Node.RegisterEventHandler<MinigameManager.MinigameOverEvent>(OnMiniGameOverEvent);
			}
		}

		private void OnDestroy()
		{
			if (global::Melbetix.Unity.Events.GlobalEvents.HasInstance)
			{
				global::Melbetix.Unity.Events.GlobalEvents.Node.RemoveEventHandler<ShootingGalleryManager.RoundStartEvent>(OnRoundStartEvent);
				global::Melbetix.Unity.Events.GlobalEvents.Node.RemoveEventHandler<ShootingGalleryManager.RoundEndEvent>(OnRoundEndEvent);
				global::Melbetix.Unity.Events.GlobalEvents.Node.RemoveEventHandler<MinigameManager.MinigameOverEvent>(OnMiniGameOverEvent);
			}
		}

		private void StartRound()
		{
			SpawnTargets();
		}

		private void SpawnTargets()
		{
			for (int i = 0; i < _targetSlots.Length; i++)
			{
				float roll = Random.Range(0f, 1f);
				// A chance of 0.3 spawns when the roll is below 0.3. A chance of 0 never spawns,
				// because the roll is never negative.
				if (roll < _targetSlots[i].PercentageChance)
				{
					GameObject newTarget = GetNewTarget();
					if (newTarget != null)
					{
						newTarget.transform.parent = base.transform;
						// Slot i sits i times the spacing along local x, so a spacing of 1.5 puts
						// slot 2 at x = 3.
						newTarget.transform.localPosition = Vector3.right * _unitsBetweenEachTarget * i;
					}
				}
			}
		}

		private void CleanupTargets()
		{
			// Children are gathered before any are destroyed. Every child is removed, not only
			// spawned targets.
			List<Transform> children = new List<Transform>(base.transform.childCount);
			for (int i = 0; i < base.transform.childCount; i++)
			{
				children.Add(base.transform.GetChild(i));
			}
			for (int j = 0; j < children.Count; j++)
			{
				Object.Destroy(children[j].gameObject);
			}
		}

		private GameObject GetNewTarget()
		{
			if (_prefabPool == null)
			{
				return null;
			}
			GameObject prefab = _prefabPool.GetPrefab();
			if (prefab == null)
			{
				return null;
			}
			return Object.Instantiate(prefab);
		}

		private void OnRoundStartEvent(ShootingGalleryManager.RoundStartEvent e)
		{
			StartRound();
		}

		private void OnRoundEndEvent(ShootingGalleryManager.RoundEndEvent e)
		{
			CleanupTargets();
		}

		private void OnMiniGameOverEvent(MinigameManager.MinigameOverEvent e)
		{
			CleanupTargets();
		}

		private void OnValidate()
		{
			if (_useAnimCurve)
			{
				for (int i = 0; i < _targetSlots.Length; i++)
				{
					// The sample point is i divided by the slot count, so four slots sample the
					// curve at 0, 0.25, 0.5 and 0.75, never at 1.
					_targetSlots[i].PercentageChance = _percentageChanceAnimCurve.Evaluate((float)i / (float)_targetSlots.Length);
				}
			}
		}

		private void OnDrawGizmos()
		{
			if (_targetSlots == null || _targetSlots.Length == 0)
			{
				return;
			}
			Gizmos.color = Color.red;
			Gizmos.DrawLine(base.transform.position, base.transform.position + Vector3.right * (_targetSlots.Length - 1) * _unitsBetweenEachTarget);
			for (int i = 0; i < _targetSlots.Length; i++)
			{
				Vector3 slotPosition = base.transform.position + Vector3.right * i * _unitsBetweenEachTarget;
				Vector3 slotForward = slotPosition + base.transform.forward;
				Gizmos.color = Color.red;
				Gizmos.DrawLine(slotPosition, slotForward);
				Gizmos.color = Color.green;
				// The red line marks a full chance of 1. The green line's length along forward is
				// scaled by the slot's chance.
				Gizmos.DrawLine(slotPosition, slotPosition + (slotForward - slotPosition) * _targetSlots[i].PercentageChance);
			}
		}
	}
}
