/*
 * Tracks per-level checkpoint state in one manager object that is created on first use and kept
 * across scene loads. Resettable objects register by ID. A first registration records the object
 * as active. A later registration, after a reload, checks temporary states first and then the
 * checkpoint's ActiveState to decide whether to track the object again or mark it destroyed.
 * MarkCheckpoint snapshots the alive flags of the loaded level's resettables and saves.
 * StoreTemporaryStatesAndClearInstances snapshots alive flags and player health into temporary
 * states, then drops the live list. Components can attach one data object per runtime type through
 * SetResetInfo and read it back with TryGetResetInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Interactions;
using Melbetix.SuperLucky.QuestSystem;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity;
using Melbetix.Unity.Config;
using UnityEngine;

using Melbetix.SuperLucky._Old.Checkpoint;

public class CheckpointManager : MonoBehaviour
{
	public CheckpointManager()
	{
	}

	/// <summary>
	/// Per-ID record that outlives the scene objects: ActiveState is the alive flag captured at the
	/// last checkpoint, and the data list holds at most one object per exact runtime type.
	/// </summary>
	private class ResettableInfo
	{
		public bool ActiveState;
		private List<object> _resettableData = new List<object>();


		/// <summary>
		/// Returns the first stored object that is a T, so an interface or base-type T can match a
		/// derived entry; with no match, info is default and the result is false.
		/// </summary>
		public bool TryGetData<T>(out T info)
		{
			for (int i = 0; i < _resettableData.Count; i++)
			{
				var d = _resettableData[i];
				if (d is T target)
				{
					info = target;
					return true;
				}
			}
			info = default(T);
			return false;
		}

		/// <summary>
		/// Replaces the entry whose exact runtime type equals newData's, else appends; null is
		/// ignored. Storing true and then false (both boxed bool) leaves a single entry holding
		/// false.
		/// </summary>
		public void SetData(object newData)
		{
			if (newData == null)
			{
				return;
			}

			for (var i = 0; i < _resettableData.Count; i++)
			{
				var curInfo = _resettableData[i];
				if (curInfo.GetType() == newData.GetType())
				{
					_resettableData[i] = newData;
					return;
				}
			}
			_resettableData.Add(newData);
		}
	}

	/// <summary>
	/// Fetched through StaticData; FirstTimeLoad limits the config-driven save deletion to a single
	/// run.
	/// </summary>
	private class DeleteSaveOnStart
	{
		public bool FirstTimeLoad = true;
	}

	
	private static CheckpointManager _instance;
	/// <summary>
	/// Keyed by resettable ID; entries stay until Clear or a filter removes them, so re-registering
	/// after a reload finds them.
	/// </summary>
	private Dictionary<string, ResettableInfo> _registeredResetInfo = new Dictionary<string, ResettableInfo>();
	/// <summary>
	/// ID to alive flag, written by StoreTemporaryStatesInteral and by first registration;
	/// RegisterInternal consults it before the checkpoint ActiveState.
	/// </summary>
	private Dictionary<string, bool> _temporaryStates = new Dictionary<string, bool>();
	/// <summary>
	/// Live instances in the current scene; emptied when temporary states are stored.
	/// </summary>
	private List<Resettable> _resettables = new List<Resettable>();
	private Dictionary<string, Vector3> _levelExitPositions = new Dictionary<string, Vector3>();

	public static CheckpointManager Instance
	{
		get
		{
			// Creates the manager if absent, so callers going through Instance get an instance;
			// HasInstance does not create one.
			EnsureInstance();
			return _instance;
		}
	}

	public static bool HasInstance => _instance != null;

	public static bool HasTemporaryHealthState { get; private set; }
	public static int TemporaryHealthState { get; private set; }

	public static DamageType LastDamageType { get; private set; }
	public static DeathType LastDeathType { get; private set; }

	public static bool HasCheckpoint { get; private set; }
	public static Vector3 CheckpointPosition { get; private set; }

	/// <summary>
	/// Fallback order: marked checkpoint, then the player's last spawn, else zero with a false
	/// result.
	/// </summary>
	public static bool GetOrCreateCheckpointPosition(out Vector3 position)
	{
		if (HasCheckpoint)
		{
			position = CheckpointPosition;
			return true;
		}

		if (PlayerController.Instance)
		{
			position = PlayerController.Instance.LastSpawnPosition;
			return true;
		}

		position = Vector3.zero;
		return false;
	}


	public static FlatScreenCameraSettings FlatScreenCameraCheckpointSettings { get; private set; }
	public static VrCameraSettings VrCameraCheckpointSettings { get; private set; }

	public static string CheckpointID { get; private set; }
	public static string CheckpointScene { get; private set; }
	public static string PreviousLevel { get; set; }
	public static string ActiveLevelName { get; private set; }
	public static string ExitOverride { get; set; }

	/// <summary>
	/// Awake runs inside AddComponent and already sets _instance and loads save data; the
	/// assignment here sets the same component.
	/// </summary>
	public static void EnsureInstance()
	{
		if (_instance == null)
		{
			// create a checkpoint manager
			var newManager = new GameObject("_CheckpointManager");
			DontDestroyOnLoad(newManager);
			_instance = newManager.AddComponent<CheckpointManager>();
		}
	}

	void FilterResettablesInternal(Func<string, bool> filter)
	{
		// remove resets that don't fit the filter
		// store in temp lists because you can't remove from an iterable
		var removalList = new List<string>();
		var reRemovalList = new List<string>();
		var indRemovalList = new List<int>();
		foreach (var tempState in _temporaryStates)
		{
			if (filter(tempState.Key))
			{
				continue;
			}

			removalList.Add(tempState.Key);
		}

		foreach (var reInfo in _registeredResetInfo)
		{
			if (filter(reInfo.Key))
			{
				continue;
			}

			reRemovalList.Add(reInfo.Key);
		}

		// Collects indices before any removal, so they refer to the unchanged list.
		setResettablesToBeRemoved();


		for (var i = 0; i < removalList.Count; i++)
		{
			_temporaryStates.Remove(removalList[i]);
		}

		for (var i = 0; i < reRemovalList.Count; i++)
		{
			_registeredResetInfo.Remove(reRemovalList[i]);
		}

		// Indices were gathered in ascending order; removing from the highest down keeps the lower
		// ones valid, e.g. for [1,3] index 3 goes first, then 1.
		for (var i = indRemovalList.Count - 1; i >= 0; i--)
		{
			_resettables.RemoveAt(indRemovalList[i]);
		}

		void setResettablesToBeRemoved()
		{
			for (var i = 0; i < _resettables.Count; i++)
			{
				var resettable = _resettables[i];
				if (filter(resettable.ID))
				{
					continue;
				}

				indRemovalList.Add(i);
			}
		}
	}

	/// <summary>
	/// Does nothing without a filter or an existing manager, and never creates one.
	/// </summary>
	public static void FilterResettables(Func<string, bool> filter)
	{
		if (filter == null || !HasInstance)
		{
			return;
		}

		Instance.FilterResettablesInternal(filter);
	}

	public static string GetCheckpointScene()
	{
		// A null CheckpointScene means none is recorded yet, so the current scene name stands in.
		return CheckpointScene == null ? SceneUtility.GetSceneName() : CheckpointScene;
	}

	/// <summary>
	/// With no active level name, returns null without resolving the world map manager.
	/// </summary>
	public static LevelInfo GetActiveLevelInfo()
	{
		var levelName = ActiveLevelName;
		if (levelName == null || levelName == "")
		{
			return null;
		}

		var wmManager = TypeRegistry.Resolve<IWorldMapManager>();
		return wmManager.GetLevelInfo(levelName);
	}

	public bool TryGetExitPositionInternal(out Vector3 exitPosition)
	{
		var levelName = SceneUtility.GetSceneName();
		// Keyed by the current scene name, so positions stored while in another scene are not
		// returned here.
		return _levelExitPositions.TryGetValue(levelName, out exitPosition);
	}

	public static bool TryGetExitPosition(out Vector3 exitPosition)
	{
		if (HasInstance)
		{
			// A non-empty ExitOverride tag that resolves to a transform wins over the stored
			// position; an unresolved tag falls through to it.
			if (!string.IsNullOrEmpty(ExitOverride))
			{
				var exitOverrideResettable = UniqueTag.GetTransform(ExitOverride);
				if (exitOverrideResettable != null)
				{
					exitPosition = exitOverrideResettable.position;
					return true;
				}
			}
			return Instance.TryGetExitPositionInternal(out exitPosition);
		}

		exitPosition = new Vector3();
		return false;
	}

	public void SetExitPositionInternal(Vector3 exitPosition)
	{
		var levelName = SceneUtility.GetSceneName();
		_levelExitPositions[levelName] = exitPosition;
	}

	public static void SetExitPosition(Vector3 exitPosition)
	{
		Instance.SetExitPositionInternal(exitPosition);
	}

	private void Awake()
	{
		// make sure this gets cleaned up
		HelperFunctions.EnsureComponent<DestroyOutsideOfPlayMode>(gameObject);

		// Set before Clear so HasInstance is true and ClearInternal runs; ClearInternal itself
		// loads save data for the current scene.
		_instance = this;
		Clear();
		LoadSaveData(SceneUtility.GetSceneName());
	}

	private void ClearInternal(string replacementLevel)
	{
		// An empty or null level falls back to the current scene name.
		if (string.IsNullOrEmpty(replacementLevel))
		{
			replacementLevel = SceneUtility.GetSceneName();
		}

		_registeredResetInfo.Clear();
		_temporaryStates.Clear();
		_resettables.Clear();
		_levelExitPositions.Clear();

		// new level, new save data!
		LoadSaveData(replacementLevel);
	}

	public static void PerformStartupDeleteSavedProgressCheck()
	{
		// Runs only while the config flag is set, and deletes only on the first call, because
		// FirstTimeLoad is then set to false; LoadSaveData calls this every time.
		if (ConfigUtility.IsBoolSet("clearSavedProgress"))
		{
			var deleteCheck = StaticData.Get<DeleteSaveOnStart>();
			if (deleteCheck.FirstTimeLoad)
			{
				DeleteSaveData();
				deleteCheck.FirstTimeLoad = false;
			}
		}
	}

	/// <summary>
	/// Deletes the profile's save file and, recursively, a sibling folder named by appending
	/// "_Data" to its path; missing items are skipped.
	/// </summary>
	public static void DeleteSaveData()
	{
		var convertedPath = PersistentSettings.ConvertToSavePath(PersistentSettings.Instance.CurrentSaveProfile);
		if (File.Exists(convertedPath))
		{
			File.Delete(convertedPath);
		}

		var extraFolder = convertedPath + "_Data";
		if (Directory.Exists(extraFolder))
		{
			Directory.Delete(extraFolder, true);
		}
	}

	public static void LoadSaveData(string levelName)
	{
		PerformStartupDeleteSavedProgressCheck();
		// Recorded before notifying the record manager; IsFreshStart and GetActiveLevelInfo read
		// it.
		ActiveLevelName = levelName;

		if (SuperLuckyRecordManager.Instance)
		{
			// clear level data and load the correct data
			SuperLuckyRecordManager.Instance.NotifyStartOfLevel(levelName);
		}
	}


	/// <summary>
	/// Instance collections are cleared only if a manager exists, while the static fields reset
	/// regardless; with the null default CheckpointScene stays null until Register or
	/// MarkCheckpoint sets it.
	/// </summary>
	public static void Clear(string replacementLevel = null)
	{
		// remove resettable trackings
		if (HasInstance)
		{
			Instance.ClearInternal(replacementLevel);
		}

		HasCheckpoint = false;
		CheckpointScene = replacementLevel;
		PreviousLevel = null;
		HasTemporaryHealthState = false;
		ExitOverride = null;
		ClearTemporaryStates();

		if (QuestManager.Instance != null)
		{
			QuestManager.Instance.ClearQuestData();
		}
	}

	/// <summary>
	/// Resets to Default damage and Damage death type.
	/// </summary>
	public static void ClearDeathInformation()
	{
		LastDamageType = DamageType.Default;
		LastDeathType = DeathType.Damage;
	}

	public static void ClearTemporaryStates()
	{
		if (HasInstance)
		{
			Instance._temporaryStates.Clear();
			HasTemporaryHealthState = false;
		}

		// Outside the hub this also clears the record manager's checkpoint permanence.
		if (SuperLuckyRecordManager.Instance && !GameConfiguration.IsInHub)
		{
			SuperLuckyRecordManager.Instance.ClearCheckpointPermanence();
		}
	}

	public static void ClearExitPosition(string levelName)
	{
		if (HasInstance)
		{
			Instance._levelExitPositions.Remove(levelName);
		}
	}

	public static void ClearExitPosition()
	{
		ClearExitPosition(SceneUtility.GetSceneName());
	}

	/// <summary>
	/// Captures player health and each live resettable's alive flag by ID, then empties the list;
	/// instances registering afterwards are decided by these flags in RegisterInternal.
	/// </summary>
	private void StoreTemporaryStatesInteral()
	{
		if (PlayerController.Instance)
		{
			HasTemporaryHealthState = true;
			TemporaryHealthState = PlayerController.Instance.Health.CurrentHealth;
		}

		for (var i = 0; i < _resettables.Count; i++)
		{
			var r = _resettables[i];
			{
				var state = !r.Destroyed;
				_temporaryStates[r.ID] = state;
			}
		}

		_resettables.Clear();
		SuperLuckyRecordManager.Instance.SaveCheckpoint();
	}

	public static void StoreTemporaryStatesAndClearInstances()
	{
		Instance.StoreTemporaryStatesInteral();
	}

	/// <summary>
	/// Returns null for an unknown ID.
	/// </summary>
	ResettableInfo GetResetInfo(string id)
	{
		_registeredResetInfo.TryGetValue(id, out var info);
		return info;
	}

	/// <summary>
	/// Only resettables in the loaded level get their ActiveState updated and receive the
	/// checkpoint event; an ID with no info is logged and skipped.
	/// </summary>
	private void MarkCheckpointInternal()
	{
		for (var i = 0; i < _resettables.Count; i++)
		{
			var resettable = _resettables[i];
			var info = GetResetInfo(resettable.ID);
			if (info == null)
			{
				Melbetix.Unity.Debug.DebugMelbetix.LogError("No resettable info for " + resettable.ID);
				continue;
			}

			if (resettable.SceneID == GameScenesInterface.loadedLevel)
			{
				info.ActiveState = !resettable.Destroyed;
				if (resettable != null)
				{
					resettable.Events.SendEvent(new ResettableCheckpointEvent(resettable));
				}
			}
		}

		SuperLuckyRecordManager.Instance.SaveCheckpoint();
	}

	public static void SetCheckpointID(string checkpointID)
	{
		CheckpointID = checkpointID;
	}

	/// <summary>
	/// Drops any temporary health state and captures camera settings only for the current camera
	/// mode, leaving the other mode's settings as they were.
	/// </summary>
	public static void MarkCheckpoint(Vector3 checkpointPosition, bool clearExitOverride = true)
	{
		CheckpointPosition = checkpointPosition;
		if (clearExitOverride)
		{
			ExitOverride = null;
		}

		HasCheckpoint = true;
		HasTemporaryHealthState = false;
		CheckpointScene = SceneUtility.GetSceneName();
		Instance.MarkCheckpointInternal();

		if (!GameConfiguration.InVrCameraMode())
		{
			FlatScreenCameraCheckpointSettings = CameraManager.Instance.GetFlatscreenCameraActiveSettings();
		}
		else
		{
			VrCameraCheckpointSettings = CameraManager.Instance.GetVrCameraActiveSettings();
		}
	}

	/// <summary>
	/// For a known ID, a temporary state overrides the checkpoint ActiveState: a stored false marks
	/// the object destroyed and leaves it untracked. A new ID is recorded as active, tracked, and
	/// given a temporary state of true.
	/// </summary>
	private void RegisterInternal(Resettable resettable)
	{
		if (null == resettable)
		{
			return;
		}

		if (_resettables.Contains(resettable))
		{
			return;
		}

		// A tracked instance was already rejected above, so an ID found here belongs to an object
		// that was recreated after a reload.
		var hasInfo = _registeredResetInfo.TryGetValue(resettable.ID, out var info);
		if (hasInfo)
		{
			// we've already got info - the resettable was deleted
			if (!_temporaryStates.TryGetValue(resettable.ID, out var isActive))
			{
				isActive = info.ActiveState;
			}

			if (isActive)
			{
				_resettables.Add(resettable);
			}
			else
			{
				resettable.MarkDestroyed();
			}
		}
		else
		{
			info = new ResettableInfo();

			info.ActiveState = true;
			_resettables.Add(resettable);
			_registeredResetInfo[resettable.ID] = info;
				
			// look for temporary states
			_temporaryStates[resettable.ID] = true;
		}
	}

	/// <summary>
	/// Objects without a Resettable, or with an unregistered ID, are ignored.
	/// </summary>
	private void SetResetInfoInternal(Component comp, object resetInfo)
	{
		if (comp == null)
		{
			return;
		}

		var resettable = comp.GetComponent<Resettable>();
		if (resettable == null)
		{
			return;
		}

		var info = GetResetInfo(resettable.ID);
		info?.SetData(resetInfo);
	}

	public static void SetResetInfo(Component comp, object resetInfo)
	{
		Instance.SetResetInfoInternal(comp, resetInfo);
	}

	public static void SetDeathInformation(DamageType lastDamage, DeathType lastDeathType)
	{
		LastDamageType = lastDamage;
		LastDeathType = lastDeathType;
	}

	/// <summary>
	/// Returns default and false when the component, its Resettable or the ID's info is missing.
	/// </summary>
	private bool TryGetResetInfoInternal<T>(Component comp, out T info)
	{
		if (comp == null)
		{
			info = default(T);
			return false;
		}

		var resettable = comp.GetComponent<Resettable>();

		if (resettable == null)
		{
			info = default(T);
			return false;
		}

		var resetInfo = GetResetInfo(resettable.ID);
		if (resetInfo == null)
		{
			info = default(T);
			return false;
		}

		return resetInfo.TryGetData(out info);
	}

	public static bool TryGetResetInfo<T>(Component comp, out T info)
	{
		return Instance.TryGetResetInfoInternal(comp, out info);
	}

	public static void Register(Resettable resettable)
	{
		// The first registration after a Clear with no level records the current scene as the
		// checkpoint scene.
		if (CheckpointScene == null)
		{
			CheckpointScene = SceneUtility.GetSceneName();
		}

		Instance.RegisterInternal(resettable);
	}

	/// <summary>
	/// Overwrites CheckpointPosition without setting HasCheckpoint, so
	/// GetOrCreateCheckpointPosition ignores it until a checkpoint is marked.
	/// </summary>
	public static void SetSpawnPosition(Vector3 position)
	{
		CheckpointPosition = position;
	}

	/// <summary>
	/// True while the active level is the current scene and no checkpoint has been marked.
	/// </summary>
	public static bool IsFreshStart()
	{
		return ActiveLevelName == SceneUtility.GetSceneName() && !HasCheckpoint;
	}
}
