/*
 * Builds a level at startup. Prefabs carrying a GenerationSocket are loaded from resource folders
 * and indexed by category and by type. A seeded random sequence then draws platform, connector and
 * landmark sockets from weighted lotteries, and each drawn socket becomes a placement region
 * handed to a PlatformSnapPlacer. Generation operations are called at three points: when
 * generation begins, after sockets are chosen and the placer's regions are cleared, and after
 * platforms are placed but before clutter is placed. FindSocket supplies sockets on demand by type
 * or category, preferring those whose difficulty lies near a target.
 */
using Melbetix.Unity;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Storage;
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
	public class RegionBasedLevelGenerator : LevelGenerator
	{
		/// <summary>
		/// One drawn choice for a region. When a threat is set and has platforms, it is used in
		/// place of the platform socket while regions are built.
		/// </summary>
		[System.Serializable]
		public class PickedRegion
		{
			[SerializeField]
			GenerationSocket _pickedThreat;
			[SerializeField]
			GenerationSocket _pickedPlatform;

			public PickedRegion(GenerationSocket threat, GenerationSocket platform)
			{
				_pickedThreat = threat;
				_pickedPlatform = platform;
			}

			public GenerationSocket PickedThreat { get { return _pickedThreat; } }
			public GenerationSocket PickedPlatform { get { return _pickedPlatform; } }
		}

		[SerializeField]
		private int _seed = 0;
		[SerializeField]
		private List<string> _socketResourceFolders;
		[SerializeField]
		private ObjectSet _collectableSet;
		[SerializeField]
		private PlatformSnapPlacer _placer;
		[SerializeField, Tooltip("Difficulty score for a multiplier of 1.")]
		private int _baseDifficulty = 20;
		[SerializeField, Tooltip("Starting range to consider for matching items within (BaseDifficulty * socket multiplier) + MinDifficultyTolerance")]
		private int _minDifficultyTolerance = 10;
		[SerializeField, Tooltip("If no matching items are found, this is how much we can grow MinDifficultyTolerance per iteration.")]
		private int _toleranceGrowthPerIteration = 5;
		[SerializeField]
		private List<SocketMeta> _platformSetSockets = new List<SocketMeta>();
		[SerializeField]
		private List<SocketMeta> _connectorSetSockets = new List<SocketMeta>();
		[SerializeField]
		private List<SocketMeta> _landmarkSetSockets = new List<SocketMeta>();

		[SerializeField, Tooltip("Debug info for which regions that were picked.")]
		private List<PickedRegion> _pickedRegions = new List<PickedRegion>();

		/// <summary>
		/// Filled by LoadSockets. Every loaded socket lands in both indexes, because sockets
		/// lacking either ID are skipped.
		/// </summary>
		private Dictionary<string, List<GenerationSocket>> _socketsByCategory = new Dictionary<string, List<GenerationSocket>>();
		private Dictionary<string, List<GenerationSocket>> _socketsByID = new Dictionary<string, List<GenerationSocket>>();

		[SerializeField]
		private int _minRegionPlatformCount = 5;
		[SerializeField]
		private int _maxRegionPlatformCount = 10;
		[SerializeField]
		private int _collectableSpawnsPerLevel = 100;
		[SerializeField]
		private int _minRegionCount = 3;
		[SerializeField]
		private int _maxRegionCount = 5;
		[SerializeField]
		private int _minLandmarkCount = 1;
		[SerializeField]
		private int _maxLandmarkCount = 3;
		public PlatformSnapPlacer Placer
		{
			get { return _placer; }
		}
		public override int Seed
		{
			get { return _seed; }
		}
		/// <summary>
		/// Lazily walks every region's spawned platforms in region order, and yields nothing when
		/// no placer is assigned.
		/// </summary>
		public override IEnumerable<GameObject> PlacedPlatforms
		{
			get
			{
				if (_placer == null)
					yield break;
				foreach (var placementRegion in _placer.PlacementRegions)
				{
					foreach (var platform in placementRegion.SpawnedPlatforms)
					{
						yield return platform;
					}
				}
			}
		}
		public override int PlacedPlatformCount
		{
			get
			{
				int result = 0;
				foreach (var region in _placer.PlacementRegions)
				{
					result += region.SpawnedPlatforms.Count;
				}
				return result;
			}
		}

		/// <summary>
		/// Returns one socket from the type or category pool, narrowed by the optional filter and
		/// drawn by tickets among those near desiredDifficulty. Returns null when the pool is empty
		/// or no candidate with tickets falls in range.
		/// </summary>
		public GenerationSocket FindSocket(string category, string typeConstraint, int desiredDifficulty, System.Func< GenerationSocket, bool> filter = null)
		{
			List<GenerationSocket> pool;
			// A type constraint takes priority over the category. With neither given there is
			// nothing to search.
			if (!string.IsNullOrEmpty(typeConstraint))
				_socketsByID.TryGetValue(typeConstraint, out pool);
			else if (!string.IsNullOrEmpty(category))
				_socketsByCategory.TryGetValue(category, out pool);
			else
				return null;

			List<GenerationSocket> filteredList;
			if (filter == null || pool == null)
				filteredList = pool;
			else
			{
				filteredList = new List<GenerationSocket>();
				for (int i = 0; i < pool.Count; ++i)
				{
					var socket = pool[i];
					if (filter(socket))
					{
						filteredList.Add(socket);
					}
				}
			}
			
			if (filteredList == null || filteredList.Count == 0)
				return null;
			// A single candidate is returned as is, without checking its difficulty or tickets.
			if (filteredList.Count == 1)
				return filteredList[0];

			Lottery<GenerationSocket> lottery = new Lottery<GenerationSocket>();

			// Widens the accepted difficulty window until something enters the lottery. Example
			// with defaults: desired 20 and scores 45 and 50 give no match at tolerance 10, 15 or
			// 20, and 45 enters at 25.
			int tolerance = _minDifficultyTolerance;
			while (lottery.Count == 0)
			{
				bool allInRange = true;
				for (int i = 0; i < filteredList.Count; ++i)
				{
					var item = filteredList[i];

					// Candidates with zero tickets count as in range but are never drawable.
					if (Mathf.Abs(item.DifficultyScore - desiredDifficulty) > tolerance)
						allInRange = false;
					else if (item.Tickets > 0)
					{
						lottery.Add(item, item.Tickets);
					}
				}
				// Stops growing once every candidate is within tolerance or growth is disabled.
				// Without this check, a pool of in-range zero-ticket sockets would loop forever.
				if (_toleranceGrowthPerIteration > 0 && !allInRange)
					tolerance += _toleranceGrowthPerIteration;
				else
					break;
			}
			if (lottery.Count > 0)
			{
				return lottery.Draw(false);
			}

			return null;
		}

		/// <summary>
		/// Lazily creates the list for a key. Empty keys are ignored, so such sockets are not
		/// indexed under that dictionary.
		/// </summary>
		void AddSocket(Dictionary<string, List<GenerationSocket>> dic, string key, GenerationSocket socket)
		{
			if (string.IsNullOrEmpty(key))
				return;
			List<GenerationSocket> list;
			dic.TryGetValue(key, out list);
			if (list == null)
			{
				list = new List<GenerationSocket>();
				dic[key] = list;
			}
			list.Add(socket);
		}

		void LoadSockets()
		{
			foreach (var folder in _socketResourceFolders)
			{
				LoadSockets(folder);
			}
		}

		void LoadSockets(string folder)
		{
			if (string.IsNullOrEmpty(folder))
				return;
			GameObject[] sockets = ResourceLoader.LoadAll<GameObject>(folder);
			foreach (var asset in sockets)
			{
				// Inactive prefabs are treated as disabled and never enter the pools.
				if (!asset.activeSelf)
					continue;
				GenerationSocket socket = asset.GetComponent<GenerationSocket>();
				if (string.IsNullOrEmpty(socket.TypeID) || string.IsNullOrEmpty(socket.CategoryID))
					continue;

				if (!string.IsNullOrEmpty(socket.CategoryID))
					AddSocket(_socketsByCategory, socket.CategoryID, socket);
				if (!string.IsNullOrEmpty(socket.TypeID))
					AddSocket(_socketsByID, socket.TypeID, socket);
			}
		}

		void DoGeneration()
		{
			// Seeding Unity's Random makes every later draw in this method, and in FindSocket
			// calls made during generation, repeatable for a given seed.
			if (_seed == 0)
				_seed = Random.Range(int.MinValue, int.MaxValue);
			Random.InitState(_seed);

			Dictionary<string, string> okSockets = new Dictionary<string, string>();
			HashSet<string> failedCategories = new HashSet<string>();

			_pickedRegions.Clear();

			DoGenerationOp((op) => op.OnGenerationBegin(this));
			// The integer Random.Range excludes its upper bound, so the +1 makes the maximum
			// reachable. The defaults give 3 to 5 regions.
			int regionCount = Random.Range(_minRegionCount, _maxRegionCount + 1);
			int landmarkCount = Random.Range(_minLandmarkCount, _maxLandmarkCount + 1);

			var picableplatformSet = GetSocketLotteryForList(_platformSetSockets);
			var picableconnectorSet = GetSocketLotteryForList(_connectorSetSockets);
			var picablelandmarkSet = GetSocketLotteryForList(_landmarkSetSockets);

			if (picableplatformSet.Count == 0) DebugMelbetix.LogError("FAILED TO PICK ANY PLATFORMS.");
			if (picableconnectorSet.Count == 0) DebugMelbetix.LogError("FAILED TO PICK ANY CONNECTORS");
			if (picablelandmarkSet.Count == 0) DebugMelbetix.LogError("FAILED TO PICK ANY LANDMARKS");

			// Spaces landmarks evenly with a random phase. With 4 regions and 2 landmarks, prob is
			// 2. A threshold of 0.5 places landmarks at i=1 and i=3, while a threshold of 1.3
			// places one only at i=2, so fewer than landmarkCount can appear.
			float prob = (float) regionCount / (float) landmarkCount;
			float threshhold = Random.value * prob;
			for (int i = 0; i < regionCount; ++i)
			{
				var platformSocket = picableplatformSet.Draw(false);

				if (platformSocket != null)
				{
					// Entries are appended in path order, as platform then connector, plus
					// landmark then connector. All entries made here have no threat.
					_pickedRegions.Add(new PickedRegion(null, platformSocket));
				}
				else
				{
					DebugMelbetix.LogError("Failed to pick a platform socket!");
				}

				var connectorSocket = picableconnectorSet.Draw(false);
				if (connectorSocket != null)
				{
					_pickedRegions.Add(new PickedRegion(null, connectorSocket));
				}
				else
				{
					DebugMelbetix.LogError("Failed to pick a connector socket!");
				}

				if (i >= threshhold)
				{
					threshhold += prob;
					var landmarkSocket = picablelandmarkSet.Draw(false);
					if (landmarkSocket != null)
					{
						_pickedRegions.Add(new PickedRegion(null, landmarkSocket));

						var landmarkConnector = picableconnectorSet.Draw(false);
						if (landmarkConnector != null)
						{
							_pickedRegions.Add(new PickedRegion(null, landmarkConnector));
						}
						else
						{
							DebugMelbetix.LogError("Failed to pick a connector for a landmark!");
						}
					}
					else
					{
						DebugMelbetix.LogError("Failed to pick a landmark!");
					}
				}

			}

			if (_placer == null)
			{
				DebugMelbetix.LogError("No Platform placer attached to LevelGenerator!", this);
				return;
			}
			// Cleared before OnSocketsSelected so that operations reacting to it see an empty
			// placer.
			_placer.PlacementRegions.Clear();
			DoGenerationOp((op) => op.OnSocketsSelected(this));
			for (int i = 0; i < _pickedRegions.Count; ++i)
			{
				var pickedRegion = _pickedRegions[i];
				PlatformSnapPlacer.PlacementRegion region = new PlatformSnapPlacer.PlacementRegion();

				GenerationSocket pickedsocket;
				// Chooses which socket supplies the region's geometry. A threat without platforms
				// falls back to the platform socket.
				if (pickedRegion.PickedThreat != null && pickedRegion.PickedThreat.Platforms != null)
					pickedsocket = pickedRegion.PickedThreat;
				else
					pickedsocket = pickedRegion.PickedPlatform;

				if (pickedsocket == null)
				{
					// Any unusable entry abandons generation before placement, keeping the regions
					// added so far.
					DebugMelbetix.LogError("Failed to pick a platform socket!");
					return;
				}
				if (pickedsocket.Platforms == null)
				{
					DebugMelbetix.LogErrorFormat("Picked socket combination without platforms! Offending socket name: {0}", pickedsocket.name);
					return;
				}
				region.PlatformSet = GetOrCreateSet(pickedsocket.Platforms);
				if (region.PlatformSet.Items.Count == 0)
				{
					DebugMelbetix.LogErrorFormat("Picked socket combination without platforms! Offending socket name: {0}", pickedsocket.name);
					return;
				}

				region.JumpSet = GetOrCreateSet(pickedsocket.Jumps);
				region.JumpChance = pickedsocket.ChanceForJump;
				// The socket's own count wins when positive. Otherwise the exclusive upper bound
				// gives 5 to 9 with the defaults.
				region.PlatformCount = pickedsocket.PlatformCount > 0 ? pickedsocket.PlatformCount : Random.Range(_minRegionPlatformCount, _maxRegionPlatformCount);

				if (pickedsocket.PlacementItems != null)
				{
					region.Clutter.Add(new PlatformSnapPlacer.ClutterSet
					{
						PrefabSet = GetOrCreateSet(pickedsocket.PlacementItems),
						Count = region.PlatformCount
					});
				}

				if (pickedRegion.PickedThreat != null)
				{
					region.Clutter.Add(new PlatformSnapPlacer.ClutterSet
					{
						PrefabSet = GetOrCreateSet(pickedRegion.PickedThreat.PlacementItems),
						Count = pickedRegion.PickedThreat.SpawnCount > 0 ? pickedRegion.PickedThreat.SpawnCount : region.PlatformCount
					});
					//Picked a threat socket as a override.
				}

				// The level's collectable budget is split evenly by integer division. For example,
				// 100 across 8 entries gives 12 each, and the remainder is dropped.
				region.Clutter.Add(new PlatformSnapPlacer.ClutterSet
				{
					PrefabSet = _collectableSet,
					Count = _collectableSpawnsPerLevel / _pickedRegions.Count
				});
				_placer.PlacementRegions.Add(region);
			}

			// Platforms are placed, operations are notified, and then clutter is placed, so
			// OnPlatformsFinished handlers run before any clutter exists.
			if (_placer.PlacementRegions.Count > 0)
			{
				_placer.Seed = _seed;
				_placer.DoPlacement();
				DoGenerationOp((op) => op.OnPlatformsFinished(this));

				_placer.DoClutterPlacement();	
			}
			else
			{
				DebugMelbetix.LogError("Failed to pick regions for platform.");
			}
		}

		/// <summary>
		/// Uses the base lookup first. Otherwise it searches by the meta's category at base
		/// difficulty and records the result, even null, in the GenerationSelection slot.
		/// </summary>
		public override GenerationSocket GetSocketForMeta(SocketMeta currentMeta)
		{
			GenerationSocket result = base.GetSocketForMeta(currentMeta);
			if (result != null)
			{
				return result;
			}
			
			result = FindSocket(currentMeta.CategoryConstraint, null, _baseDifficulty, null);
			StaticData.Get<GenerationSelection>().SetSocket(currentMeta.Slot, result);

			return result;
		}

		/// <summary>
		/// Sockets must be indexed before generation, because the lotteries and FindSocket read the
		/// socket pools.
		/// </summary>
		void Start()
		{
			LoadSockets();

			DoGeneration();
		}
	}
}
