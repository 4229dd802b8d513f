using System.Collections.Generic;
using Melbetix.Unity.Events;
using UnityEngine;
using Melbetix.SuperLucky.Gameplay;
using Melbetix.SuperLucky.Gameplay.GameProgress;
using GameProgressChangedEvent = Melbetix.SuperLucky.Gameplay.GameProgress.GameProgressRequirement.GameProgressChangedEvent;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Global;
using TMPro;

namespace Melbetix.SuperLucky.UnlockTracking
{
	public class UnlockTracker : Element
	{
		public static UnlockTracker Instance = null;
		
		/// <summary>
		/// Time to spend holding while displaying a "new unlock" notification. If two unlockables are met at once, there is this much time between them
		/// </summary>
		[SerializeField]
		private float _unlockQueueTimer = 5f;
		
		//we can load these up at resources.load, via unlockableData
		private Object[] _unlockables;

		public class UnlockableObject
		{
			public Unlockable Unlockable;
			public bool IsUnlocked;

			public UnlockableObject(Unlockable unlockable)
			{
				Unlockable = unlockable;
				// Anything already unlocked when the tracker is created starts as unlocked and is
				// never queued, so past unlocks raise no notification.
				IsUnlocked = unlockable.AreUnlockRequirementsComplete();
			}

			public void MarkUnlocked()
			{
				IsUnlocked = true;
			}
		}

		private List<UnlockableObject> _unlockableObjects = new List<UnlockableObject>();
		private List<UnlockableObject> _unlockNotifyQueue = new List<UnlockableObject>();

		private float _lastTimeNotifyUnlocked = -10f;

		private void Awake()
		{
			// The first instance is kept, and later trackers do not replace Instance.
			if(Instance == null)
				Instance = this;
		}
	
		new void Start()
		{
			// Listen for any changes to game progress, which triggers checking for possible unlocks
			GlobalEvents.Node.RegisterEventHandler<GameProgressChangedEvent>(OnUnlockNotifyEvent);

			
			// Convert to a list of existing unlockablecontent
			_unlockables = Resources.LoadAll("UnlockableData");

			// Creates a list of UnlockableObjects with the regular data dumps (unlockable) and only shipped with state data (isunlocked)
			foreach (var unlockable in _unlockables)
			{
				// Assets of other types under UnlockableData are skipped.
				var asUnlockable = unlockable as Unlockable;

				if (asUnlockable != null)
				{
					_unlockableObjects.Add(new UnlockableObject(asUnlockable));
				}
			}
		}

		private void OnEnable()
		{
			GameConfiguration.OnAllScenesLoaded += OnLevelFinishedLoading;
		}

		private void OnDisable()
		{
			GameConfiguration.OnAllScenesLoaded -= OnLevelFinishedLoading;
		}

		private void OnLevelFinishedLoading()
		{
			// About to load a new level; anything that has unlocked so far has to go through main menu anyways, so there is no point in notifying anything.
			// When buttons are re-activated, UIBadge or the equivalent will search for the unlocked state instead.
			GlobalEvents.Node.RemoveEventHandler<GameProgressChangedEvent>(OnUnlockNotifyEvent);

			// Re-register the unlock event so that any new game progress will notify
			GlobalEvents.Node.RegisterEventHandler<GameProgressChangedEvent>(OnUnlockNotifyEvent);
		}

		private void Update()
		{
			// We want to hold the UI on screen for a second between the first two unlock notifications because otherwise we won't have
			// time to read the first and we may miss some unlocks.

			// ie. Get character 1, wait a few seconds for dialog to leave THEN get character 2 swapped in
			// If the notifier is being spammed by too many unlocks happening at the same time, queue the unlock notification for later.

			if (_unlockNotifyQueue.Count == 0 || Time.time < _lastTimeNotifyUnlocked + _unlockQueueTimer)
				return;

			DoSingleNotifyUnlock(_unlockNotifyQueue[0]);
			_unlockNotifyQueue.RemoveAt(0);
		}

		private void DoSingleNotifyUnlock(UnlockableObject unlockableObject)
		{
			// DRYNESS - copy pasted from UnlockableObjectController.NotifyUnlock_Internal
			GameObject unlockScore = Score.Show(unlockableObject.Unlockable.UnlockString,
				PlayerController.Instance.transform.position + Vector3.up * 2f,
				Color.white,
				1f,
				true,
				"UI/UIScoreFlyoffLong");

			Effect.Play("StarBurst_Loop", unlockScore.transform, unlockScore.transform.position, true);

			_lastTimeNotifyUnlocked = Time.time;
		}

		/// <summary>
		/// Called whenever our game progress is updated (most likely in specific ways, but not necessarily just due to unlocking something)
		/// </summary>
		private void OnUnlockNotifyEvent(GameProgressChangedEvent e)
		{
			foreach (var unlockable in _unlockableObjects)
			{
				//if this isn't already set to isunlocked and the unlock rule is true now
				if (!unlockable.IsUnlocked && unlockable.Unlockable.AreUnlockRequirementsComplete())
				{
					// The unlock actually occurs below - this happens in time for the unlockable object to be setup as unlocked in the same frame

					//everything in here needs to happen once and only once per new unlock
					_unlockNotifyQueue.Add(unlockable);	//score.show is what we do here - in unlockableobjectcontroller it's the same for registering unlockable objects we already know about
					// Marking in the same pass stops a later progress event from queuing this
					// unlock again, so each unlock is notified once.
					unlockable.MarkUnlocked();			//mark an unlocked var in this object
				}
			}
		}

		/// <summary>
		/// Function that detects whether an unlockable has been acquired yet.
		/// </summary>
		public bool IsItemUnlocked(Unlockable unlockable)
		{
			for (int i = 0; i < _unlockableObjects.Count; i++)
			{
				var uo = _unlockableObjects[i];
				if (unlockable == uo.Unlockable)
				{
					return uo.IsUnlocked;
				}
			}

			// Unlockables that are not tracked report as locked, including any queried before
			// Start fills the list.
			return false;
		}
	}
}
