/*
 * Builds analytics payloads as a hierarchy of event classes and sends them through
 * TelemetryClientManager. BaseEvent captures the build id, VR mode and device identity.
 * GameplayBaseEvent adds the active scene, level, input device and player position and stats, and
 * each concrete event adds its own fields. Every SetValues calls ResetBaseValues, directly or
 * through base.SetValues, before setting its own fields, so the shared context is sampled at the
 * moment the event is filled. Callers construct an event, call SetValues, then pass it to
 * FireEvent, which sends nothing while running inside the Unity editor.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.VR;
using InControl;

using I2.Loc;
using Microsoft.Xbox.Telemetry.UnityClient;
using Newtonsoft.Json;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.Trinkets;

namespace Melbetix.SuperLucky.Telemetry
{
	/// <summary>
	/// TelemetryClientWrapper contains all the different types of events we can fire off to the game analytics.
	/// </summary>
	public static class TelemetryClientWrapper
	{
		/// <summary>
		/// Returns early in the editor, so play sessions there never reach the client manager; in a
		/// player build it fetches the manager through GetClientManager on every call and forwards
		/// the payload unchanged.
		/// </summary>
		public static void FireEvent(object payload)
		{
			if(Application.isEditor)
			{
				return;
			}

			TelemetryClientManager clientManager = TelemetryClientManager.GetClientManager();
			clientManager.FireEvent(payload);
		}

		#region BaseClasses - Abstract

		/// <summary>
		/// MemberSerialization.OptIn makes Json.NET serialize only members explicitly marked for
		/// serialization, and the same setting is repeated on the derived event classes.
		/// </summary>
		[JsonObject(MemberSerialization.OptIn)]
		public abstract class BaseEvent
		{
			private string _buildId;
			private string _deviceId;
			private string _clientId;
			private string _sandboxId;
			private string _playerSessionId;
			private string _appVersionId;
			private string _userId;
			/// <summary>
			/// Protected rather than private because TechSpecificationEvent reads it to choose
			/// which resolution to report.
			/// </summary>
			protected bool _vrSession;

			protected BaseEvent()
			{
			}

			/// <summary>
			/// When GameConfiguration has no instance, the build id becomes a readable placeholder
			/// and VR is reported as off. The device name and unique identifier are read from
			/// SystemInfo in both cases.
			/// </summary>
			protected virtual void ResetBaseValues()
			{
				if(GameConfiguration.Instance != null)
				{
					_buildId = GameConfiguration.Instance.BuildId;
					_vrSession = GameConfiguration.InVrCameraMode();
				}
				else
				{
					_buildId = "No ID; No GameConfig Instance";
					_vrSession = false;
				}

				_deviceId = SystemInfo.deviceName;
				_clientId = SystemInfo.deviceUniqueIdentifier;
			}
		}

		[JsonObject(MemberSerialization.OptIn)]
		public abstract class GameplayBaseEvent : BaseEvent
		{
			private string _levelId;
			private float _timeSinceLevelLoad;
			private string _levelSessionId;
			private float _playerPositionX;
			private float _playerPositionY;
			private float _playerPositionZ;
			private int _playerHealth;
			private int _playerLives;
			private int _playerCoins;
			private int _playerScore;
			private string _inputTypeId;

			protected GameplayBaseEvent()
			{
			}

			/// <summary>
			/// Runs the base reset first so build and device fields are filled before the scene,
			/// level and player state are added.
			/// </summary>
			protected override void ResetBaseValues()
			{
				base.ResetBaseValues();

				_levelId = SceneManager.GetActiveScene().name;
				_timeSinceLevelLoad = GameConfiguration.Instance.TimeSinceLastLevelLoad;
				// Falls back to "No Active Level" when CheckpointManager has no instance.
				_levelSessionId = CheckpointManager.HasInstance ? CheckpointManager.ActiveLevelName : "No Active Level";

				_inputTypeId = InputManager.ActiveDevice.Name;

				Vector3 playerPos;
				// Player stats are read only when both the player and the record manager exist;
				// otherwise every stat is zero and the position is the origin.
				if(PlayerController.Instance != null && SuperLuckyRecordManager.Instance != null)
				{
					playerPos = PlayerController.Instance.Position;
					// Health is reported as 0 when the player has no Health component.
					_playerHealth = PlayerController.Instance.Health != null ? PlayerController.Instance.Health.CurrentHealth : 0;
					// Coins and score use -1 when no level is loaded. This separates a present
					// player outside a level (-1) from the no-player branch below (0).
					_playerCoins = SuperLuckyRecordManager.IsLevelLoaded ? SuperLuckyRecordManager.Instance.LevelStats.TotalCoins.GetIntValue() : -1;
					_playerScore = SuperLuckyRecordManager.IsLevelLoaded ?  Score.CurrentScore : -1;
					_playerLives = SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.GetIntValue();
				}
				else
				{
					// The default Vector3 constructor gives (0, 0, 0).
					playerPos = new Vector3();
					_playerHealth = 0;
					_playerLives = 0;
					_playerCoins = 0;
					_playerScore = 0;
				}
				_playerPositionX = playerPos.x;
				_playerPositionY = playerPos.y;
				_playerPositionZ = playerPos.z;
			}
		}
		#endregion

		#region BaseClasses - Concrete
		/// <summary>
		/// Tech Events seem to be a recurring theme in our telemetry. Because these events track information about the user's
		/// computer, we always collect it. Any important additions should be included into the Techspec.
		/// </summary>
		[JsonObject(MemberSerialization.OptIn)]
		public class TechSpecificationEvent : GameplayBaseEvent
		{
			private string _clientDeviceTypeID;
			private string _clientDeviceOSVersion;
			private string _hardwareID;
			private string _language;
			private string _cpuName;
			private int _cpuCores;
			private string _gfxName;
			private string _gfxVendor;
			private int _ram;
			private int _vram;
			private int _screenResolutionX;
			private int _screenResolutionY;

			public TechSpecificationEvent()
			{
			}

			/// <summary>
			/// ResetBaseValues must run first, because _vrSession, which is checked below, is set
			/// there.
			/// </summary>
			public virtual void SetValues()
			{
				ResetBaseValues();

				_cpuName = SystemInfo.processorType;
				_cpuCores = SystemInfo.processorCount;
				_gfxName = SystemInfo.graphicsDeviceName;
				_gfxVendor = SystemInfo.graphicsDeviceVendor;

				// Reports a placeholder string when localization has not been initialized yet.
				_language = LocalizationManager.IsInitialized ? LocalizationManager.CurrentLanguageCode : "No Language; Not Initialized";

				_clientDeviceTypeID = SystemInfo.deviceType.ToString();
				_clientDeviceOSVersion = SystemInfo.operatingSystem;
				// Comes from the same SystemInfo property as the base _clientId, so both fields
				// hold the same value.
				_hardwareID = SystemInfo.deviceUniqueIdentifier;
				_ram = SystemInfo.systemMemorySize;
				_vram = SystemInfo.graphicsMemorySize;

				_screenResolutionX = Screen.width;
				_screenResolutionY = Screen.height;

				// In a VR session the window size is replaced by the per-eye texture dimensions
				// from VRSettings.
				if(_vrSession)
				{
					_screenResolutionX = VRSettings.eyeTextureWidth;
					_screenResolutionY = VRSettings.eyeTextureHeight;

				}
			}
		}
		#endregion

		#region live events

		[JsonObject(MemberSerialization.OptIn)]
		public class HeartbeatEvent : TechSpecificationEvent
		{
			private float _avgFps;
			private float _minFps;
			private float _maxFrameTime;

			/// <summary>
			/// Memory in Bytes
			/// </summary>
			private long _avgMemoryUsage;

			/// <summary>
			/// Memory in Bytes
			/// </summary>
			private long _maxMemoryUsage;

			/// <summary>
			/// Memory in Bytes
			/// </summary>
			private long _totalMemoryReserved;

			public HeartbeatEvent()
			{
			}

			/// <summary>
			/// base.SetValues fills the tech-spec, gameplay and base fields before the frame-rate
			/// and memory figures are read from GameConfiguration.
			/// </summary>
			public override void SetValues()
			{
				base.SetValues();

				_avgFps = GameConfiguration.Instance.CurrentFps;
				_minFps = GameConfiguration.Instance.MinFps;
				_maxFrameTime = GameConfiguration.Instance.CurrentMaxFrame;

				// Telemetry only takes ints, and MBs is a fine representation
				_avgMemoryUsage = GameConfiguration.Instance.AvgMemoryUsage / 1048576;
				// 1048576 is 1024 × 1024, so integer division turns 268,435,456 bytes into 256 and
				// drops any remainder; for example, 1,048,575 bytes becomes 0.
				_maxMemoryUsage = GameConfiguration.Instance.MaxMemoryUsage / 1048576;
				_totalMemoryReserved = GameConfiguration.Instance.TotalMemoryReserved / 1048576;
			}
		}

		[JsonObject(MemberSerialization.OptIn)]
		public class ItemCollectedEvent : GameplayBaseEvent
		{
			private string _itemType;
			private string _itemId;

			public ItemCollectedEvent()
			{
			}

			/// <summary>
			/// uniqueId is stored as the item id alongside the item type.
			/// </summary>
			public virtual void SetValues(string itemType, string uniqueId)
			{
				ResetBaseValues();
				_itemType = itemType;
				_itemId = uniqueId;
			}
		}

		[JsonObject(MemberSerialization.OptIn)]
		public class LevelStartEvent : GameplayBaseEvent
		{
			private string _activeLevel;			//Was level id
			private float _loadTime;
			private string _transitionFromScene;	//Was MapPageID
			private int _levelPlayCount;
			private int _levelPlayIndex;

			public LevelStartEvent()
			{
			}

			/// <summary>
			/// playCount goes to _levelPlayCount, and totalPlayCount goes to _levelPlayIndex.
			/// </summary>
			public virtual void SetValues(string activeLevel, float loadTime, string transitionFromScene, int playCount, int totalPlayCount)
			{
				ResetBaseValues();
				_activeLevel = activeLevel;
				_loadTime = loadTime;
				_transitionFromScene = transitionFromScene;
				_levelPlayCount = playCount;
				_levelPlayIndex = totalPlayCount;
			}
		}

		[JsonObject(MemberSerialization.OptIn)]
		public class LevelEndEvent : GameplayBaseEvent
		{
			private int _totalDeaths;
			private float _totalTime;
			private string _exitStatus;

			/// <summary>
			/// Was the game paused during the level.
			/// </summary>
			private bool _pauseHappened;
			/// <summary>
			/// Total Coins in level 
			/// </summary>
			private int _totalCoinsInLevel;
			/// <summary>
			/// Total Score in level. Damn those smarty pants speedrunners. 
			/// </summary>
			private int _totalScoreInLevel;
			private bool _shamrockCoinCollected;
			private string _checkpointID;
			private string _luckyLetters;

			public LevelEndEvent()
			{
			}

			/// <summary>
			/// Besides its parameters, this reads shamrock collection and the checkpoint id from
			/// the record and checkpoint managers, so SuperLuckyRecordManager.Instance must exist
			/// when it is called.
			/// </summary>
			public virtual void SetValues(int totalDeaths, float totalTime, string exitStatus, bool pauseHappened, int totalCoinsInLevel, int totalScoreInLevel)
			{
				ResetBaseValues();
				_totalDeaths = totalDeaths;
				_totalTime = totalTime;
				_exitStatus = exitStatus;
				_pauseHappened = pauseHappened;
				_totalCoinsInLevel = totalCoinsInLevel;
				_totalScoreInLevel = totalScoreInLevel;
				_shamrockCoinCollected = SuperLuckyRecordManager.Instance.LevelStats.HasCollectedItem("shamrock");
				_checkpointID = CheckpointManager.CheckpointID;

				// Builds five slots in token order: a collected token adds its letter in upper
				// case, and a missing one adds " _ ". For letters L0 to L4 with only L0 and L2
				// collected, the result is "L0 _ L2 _  _ ", so the length varies with how many
				// letters were found.
				_luckyLetters = "";
				for (int x = 0; x < 5; x++)
				{
					string letter = TrinketRewardManager.GetTokenLetter(x);

					// The item id uses the letter exactly as GetTokenLetter returns it;
					// upper-casing applies only to the reported string.
					if (SuperLuckyRecordManager.Instance.LevelStats.HasCollectedItem("lucky_letter_" + letter) == true)
					{
						_luckyLetters += letter.ToUpper();
					}
					else
					{
						_luckyLetters += " _ ";
					}
				}
			}
		}

		[JsonObject(MemberSerialization.OptIn)]
		public class PlayerDeathEvent : GameplayBaseEvent
		{
			private string _lastDamageType;
			private string _causeOfDeath;
			private string _lastEnemyType;

			public PlayerDeathEvent()
			{
			}

			/// <summary>
			/// The three strings are stored as given, after the shared gameplay context is
			/// refreshed.
			/// </summary>
			public virtual void SetValues(string lastDamageType, string causeOfDeath, string lastEnemyType)
			{
				ResetBaseValues();
				_lastDamageType = lastDamageType;
				_causeOfDeath = causeOfDeath;
				_lastEnemyType = lastEnemyType;
			}
		}

		[JsonObject(MemberSerialization.OptIn)]
		public class EnemyKilledEvent : GameplayBaseEvent
		{
			private string _enemyType;
			private string _damageType;
			private string _causeOfDeath;
			private int _comboCount;

			public EnemyKilledEvent()
			{
			}

			/// <summary>
			/// comboCount is recorded with the kill, together with the enemy, damage type and cause
			/// strings.
			/// </summary>
			public virtual void SetValues(string enemyType, string damageType, string causeOfDeath, int comboCount)
			{
				ResetBaseValues();
				_enemyType = enemyType;
				_damageType = damageType;
				_causeOfDeath = causeOfDeath;
				_comboCount = comboCount;
			}
		}
		#endregion

		#region static/one-time events
		[JsonObject(MemberSerialization.OptIn)]
		public class ObjectInteractionEvent : GameplayBaseEvent
		{
			private string _interactionType; // Button Down, Button Up, Being Carried(continuous as long as the object in question is in the player's hand
			private string _objectID;

			public ObjectInteractionEvent()
			{
			}

			/// <summary>
			/// Refreshes the gameplay context, then records the interaction type and object id as
			/// passed in.
			/// </summary>
			public virtual void SetValues(string interactionType, string objectID)
			{
				ResetBaseValues();
			    _interactionType = interactionType;
			    _objectID = objectID;
			}
		}

		/// <summary>
		/// Extends BaseEvent rather than GameplayBaseEvent, so it carries no scene or player state,
		/// only build and device context plus the static BuildInfo values.
		/// </summary>
		public class BuildInfoEvent : BaseEvent
		{
			private string _buildName;
			private string _buildBranch;
			private string _buildConfig;
			private string _binarySource;
			private string _changelistId;

			public BuildInfoEvent()
			{
			}

			public virtual void SetValues()
			{
				ResetBaseValues();
				_buildName = BuildInfo.BuildName;
				_buildBranch = BuildInfo.BuildBranch;
				_buildConfig =BuildInfo.BuildConfiguration;
				_binarySource = BuildInfo.BinarySource;
				_changelistId = BuildInfo.ChangelistId;
			}
		}

		/// <summary>
		/// Like BuildInfoEvent, this skips gameplay context and adds only the achievement id to the
		/// base fields.
		/// </summary>
		public class AchievementEvent : BaseEvent
		{
			private string _achievementId;

			public AchievementEvent()
			{
			}

			public virtual void SetValues(string achievementId)
			{
				ResetBaseValues();
				_achievementId = achievementId;
			}
		}
		#endregion
	}
}
