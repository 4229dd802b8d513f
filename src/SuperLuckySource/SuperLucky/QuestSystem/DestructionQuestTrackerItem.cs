/*
 * Marks a scene object whose destruction counts toward a destruction quest. When the object is
 * destroyed outside scene loading, it sets its flag, saves it through its record element and asks
 * the tracker to recheck progress. When saved state is restored with the flag set, the object
 * destroys itself again.
 */
using System;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Records;
using UnityEngine;

namespace Melbetix.SuperLucky.QuestSystem
{
	using Game = global::Game;
	public class DestructionQuestTrackerItem : MonoBehaviour, ISerializeToObjectTable
	{
		public bool WasDestroyed
		{
			get
			{
				return this._wasDestroyed;
			}
		}

		public bool OnlyRememberAtCheckpoint { get; private set; }

		public void SetOnlyRememberAtCheckpoint(bool state)
		{
			this.OnlyRememberAtCheckpoint = state;
		}

		public void SerializeToObjectTable(ObjectTable.AccessStream stream)
		{
			stream.Serialize(ref this._wasDestroyed);
			// When reading, a restored true flag removes the object again, so a destroyed target
			// stays gone after a reload.
			if (this._wasDestroyed && !stream.IsWriting)
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}

		public void SetTracker(DestructionQuestTracker tracker)
		{
			this._tracker = tracker;
		}

		private void Start()
		{
			RecordRootComponent recordRoot = base.GetComponentInParent<RecordRootComponent>();
			// Registration happens in Start, so SetOnlyRememberAtCheckpoint only takes effect if
			// it is called before then.
			this._element = recordRoot.RegisterElement(this, this.OnlyRememberAtCheckpoint ? RecordPermanence.InThisCheckpoint : RecordPermanence.Level, RecordPermanence.Level);
		}

		private void OnDestroy()
		{
			// Skips destruction caused by loading a level or scene, and objects already flagged,
			// such as those removed by the restore above.
			if (this._wasDestroyed || Game.IsLoadingLevel || GameConfiguration.HasJustLoadedScene)
			{
				return;
			}
			// The flag is set before SerializeToTable so that true is what gets saved.
			this._wasDestroyed = true;
			if (this._element != null)
			{
				this._element.SerializeToTable();
			}
			if (this._tracker != null)
			{
				this._tracker.CheckProgress();
			}
		}

		private RecordElement _element;

		private bool _wasDestroyed;

		private DestructionQuestTracker _tracker;
	}
}
