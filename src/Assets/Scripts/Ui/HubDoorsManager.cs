/*
 * Tracks shamrock progress across the game's regions and drives the level doors of one region in a
 * hub scene. Static helpers read level definitions from the resolved IWorldMapManager and
 * collection flags from SuperLuckyRecordManager. They count collected and possible shamrocks, turn
 * them into a percentage and push it to the region's achievement. The component registers itself
 * as Instance in Awake, resolves its region on Start, chains each door to the next and tries to
 * unlock it. It persists the index of the last door used through a disk-backed record element.
 */
namespace Melbetix.SuperLucky.Ui
{
	using Achievements;
	using System.Collections.Generic;
	using DebugMelbetix = Melbetix.Unity.Debug.DebugMelbetix;
	using I2.Loc;
	using Melbetix.SuperLucky;
	using Melbetix.SuperLucky.Records;
	using Melbetix.SuperLucky.WorldMap;
	using Melbetix.Unity;
	using Melbetix.Unity.Config;
	using System;
	using UnityEngine;

	public class HubDoorsManager : MonoBehaviour, ISerializeToObjectTable
	{
		public static HubDoorsManager Instance { get; private set; }

		[SerializeField] private GameObject[] Doors;
		[Header("Region this Door Manager should populate doors in scene with")]
		[SerializeField] private string _regionName;

		/// <summary>
		/// Fixed set of region ids that the game-wide totals add up; regions outside it are never
		/// counted.
		/// </summary>
		private static string[] _allChapters = { "chapter_a", "chapter_b", "chapter_c", "chapter_d", "chapter_e" };
		/// <summary>
		/// Per-level collection keys, so at most four shamrocks per level can be counted.
		/// </summary>
		private static string[] _shamrockKeys = { "shamrock1", "shamrock2", "shamrock3", "shamrock4" };
		private RegionInfo _regionInfo;
		private IWorldMapManager _worldMapManager;
		private RecordElement _record;
		private bool _wasInitialized;
		private int _lastDoorIndex = -1;
		private int _totalPotentialShamrocksInGame = 0;
		private int _totalCollectedShamrocksInGame = 0;
		private int _totalShamrocksCollected = -1;
		private int _totalShamrocksInRegion = -1;

		/// <summary>
		/// Regions missing from this map get no achievement update.
		/// </summary>
		public static Dictionary<string, AchievementTable.Achievements> RegionsMappedToAchievements = new Dictionary<string, AchievementTable.Achievements>()
		{
			{ "chapter_a", AchievementTable.Achievements.ACH_CLOVERS_SKYWORLD },
			{ "chapter_b", AchievementTable.Achievements.ACH_CLOVERS_VEGGIE },
			{ "chapter_c", AchievementTable.Achievements.ACH_CLOVERS_HOLIDAY },
			{ "chapter_d", AchievementTable.Achievements.ACH_CLOVERS_SPOOKY },
			{ "chapter_e", AchievementTable.Achievements.ACH_CLOVERS_DLC1 }
		};

		public static int CalculateTotalCollectedShamrocksInRegion(string regionName)
		{
			var totalCollected = 0;
			var worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
			var regions = worldMapManager.GetAllRegionInfos();
			RegionInfo regionInfo = null;
			// A region id that is not found leaves regionInfo null, which is logged and counted as
			// 0.
			regions.TryGetValue(regionName, out regionInfo);
			
			if (regionInfo == null)
			{
				DebugMelbetix.LogErrorFormat("Failed to get region for {0} in HubDoorsManager.CalculateTotalCollectedShamrocksInRegion", regionName);
				return 0;
			}

			for (int i = 0; i < regionInfo.LevelInfoCount; ++i)
			{
				var levelInfo = regionInfo.GetLevelInfoAt(i);
				if (levelInfo == null)
				{
					continue;
				}

				var levelStats = SuperLuckyRecordManager.Instance.GetLevelStats(levelInfo.Scene);
				if (levelStats == null)
				{
					continue;
				}

				// Stops at the smaller of the key count and the level's own shamrock count, so a
				// level with two shamrocks only checks shamrock1 and shamrock2.
				for (int j = 0; j < _shamrockKeys.Length && j < levelInfo.NumberOfShamrocksInLevel; ++j)
				{
					if (levelStats.HasCollectedItem(_shamrockKeys[j]))
					{
						totalCollected++;
					}
				}
			}

			return totalCollected;
		}

		public static void CheckForShamrockRegionAchievementComplete(string regionId)
		{
			var progress = CalculateProgressCompletedInRegion(regionId);

			var achievements = TypeRegistry.Resolve<IAchievementHandler>();
			var achievementToUpdate = AchievementTable.Achievements.UNKNOWN;
			if (RegionsMappedToAchievements.TryGetValue(regionId, out achievementToUpdate))
			{
				// Progress is sent as the whole-number percentage from
				// CalculateProgressCompletedInRegion.
				achievements.UpdateAchievementProgress(AchievementTable.AchievementIdToString(achievementToUpdate), progress);
			}
		}

		public static int CalculateTotalCollectedShamrocksInGame()
		{
			var totalCollected = 0;

			for (int i = 0; i < _allChapters.Length; ++i)
			{
				var chapterId = _allChapters[i];
				totalCollected += CalculateTotalCollectedShamrocksInRegion(chapterId);
			}

			return totalCollected;
		}

		public static int CalculateTotalPotentialShamrocksInGame()
		{
			var totalPotential = 0;
			var worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();

			for (int i = 0; i < _allChapters.Length; ++i)
			{
				var chapterId = _allChapters[i];
				totalPotential += worldMapManager.GetRegionTotalShamrockCount(chapterId);
			}

			return totalPotential;
		}

		public static int CalculateProgressCompletedInRegion(string region)
		{
			var worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();

			if (worldMapManager == null)
			{
				return 0;
			}

			var totalPotential = worldMapManager.GetRegionTotalShamrockCount(region);
			var totalShamrocks = CalculateTotalCollectedShamrocksInRegion(region);

			// Floored and held at or below 99 until every shamrock is collected, so 7 of 8 gives
			// 87 and only 8 of 8 gives 100; with zero possible shamrocks the comparison fails and
			// 100 is returned.
			return totalShamrocks < totalPotential ? Mathf.Min(Mathf.FloorToInt((float)totalShamrocks / (float)totalPotential * 100f), 99) : 100;
		}

		private void EnsureRegionInfo()
		{
			if (_regionInfo != null)
			{
				return;
			}

			// Resolved again on every call while the region is still unknown.
			_worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
			
			// With no region name _regionInfo stays null, and Start then skips all door setup.
			if (!string.IsNullOrEmpty(_regionName))
			{
				_worldMapManager.GetAllRegionInfos().TryGetValue(_regionName, out _regionInfo);
			}
		}

		public bool TryGetLastDoor(out GameObject door)
		{
			// Registers the record first, so the stored index is loaded even when this is called
			// before Start.
			Initialize();
			if (_lastDoorIndex >= 0 && _lastDoorIndex < Doors.Length)
			{
				door = Doors[_lastDoorIndex];
				return true;
			}
			door = null;
			return false;
		}

		public void SetLastDoor(GameObject door)
		{
			// A door not in Doors gives -1 from Array.IndexOf, so TryGetLastDoor then reports no
			// door.
			_lastDoorIndex = (door != null ? Array.IndexOf(Doors, door) : -1);
			// Before Initialize has run there is no record, and the new index lives only in
			// memory.
			if (_record != null)
			{
				_record.SerializeToTable();
			}
		}

		public int GetTotalCollectedShamrocksInGame()
		{
			// Only positive totals are cached; a total of zero is recomputed on every call.
			if (_totalCollectedShamrocksInGame > 0)
			{
				return _totalCollectedShamrocksInGame;
			}

			_totalCollectedShamrocksInGame = CalculateTotalCollectedShamrocksInGame();
			return _totalCollectedShamrocksInGame;
		}

		public int GetTotalPotentialShamrocksInGame()
		{
			if (_totalPotentialShamrocksInGame > 0)
			{
				return _totalPotentialShamrocksInGame;
			}

			_totalPotentialShamrocksInGame = CalculateTotalPotentialShamrocksInGame();
			return _totalPotentialShamrocksInGame;
		}

		private void Awake()
		{
			// Set on every Awake, so the last instance to wake is the one returned.
			Instance = this;
		}

		private void UpdateDoors()
		{
			if (_regionInfo != null)
			{
				DoorInfo lastDoorInfo = null;

				// Doors beyond the region's level count are neither linked nor unlocked.
				for (int i = 0; i < Doors.Length; i++)
				{
					if (i < _regionInfo.LevelInfoCount)
					{
						var levelInfo = _regionInfo.GetLevelInfoAt(i);
						var doorInfo = Doors[i].GetComponent<DoorInfo>();

						if (lastDoorInfo != null)
						{
							lastDoorInfo.SetNextDoor(doorInfo);
						}

						// Door i is paired with level i, and the previous door has already been
						// linked to this one.
						doorInfo.TryUnlockLevel(_regionInfo, levelInfo, false, false);

						lastDoorInfo = doorInfo;
					}
				}
			}
		}

		private void UnlockAllDoors_Internal()
		{
		}

		private void Initialize()
		{
			if (_wasInitialized)
			{
				return;
			}

			_wasInitialized = true;
			_record = RecordRootComponent.RegisterAttachedElement(this, RecordPermanence.Disk, RecordPermanence.Disk);
		}

		private void Start()
		{
			EnsureRegionInfo();
			UpdateDoors();


			if (Doors == null || Doors.Length == 0)
			{
				return;
			}

			if (_regionInfo != null)
			{
				// The first door gets a second unlock attempt with the first flag set to true,
				// after the pass in UpdateDoors.
				Doors[0].GetComponent<DoorInfo>().TryUnlockLevel(_regionInfo, _regionInfo.GetLevelInfoAt(0), true, false);
			}
			// Runs after door setup and is skipped entirely when Doors is empty.
			Initialize();
		}

		public void SerializeToObjectTable(ObjectTable.AccessStream stream)
		{
			Debug.LogFormat("Serializing {0} {1} {2}", this.name, stream.IsWriting, _lastDoorIndex);
			// The same call reads or writes depending on the stream's direction, so _lastDoorIndex
			// is the only persisted value.
			stream.Serialize(ref _lastDoorIndex);
		}
	}
}
