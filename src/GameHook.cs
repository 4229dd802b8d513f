/*
 * GameHook is the single scene-level driver: it runs the per-frame game update, owns every scene
 * transition, and manages the cursor, the pause menu, demo timeouts and screenshots. The public
 * Load methods refuse to start while `_reloadingLevel` is set. Otherwise they start a coroutine
 * that sets the flag, fades the camera and audio, updates records and checkpoints according to the
 * load kind, and then hands the scene load to Game. Update skips input and gameplay handling while
 * that flag is set. Cursor state is static: components add or remove locks, the lock callback
 * stores the desired state, and Update applies it every frame.
 */
using Newtonsoft.Json;
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Ui;
using Melbetix.SuperLucky.Utilities;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.SuperLucky.Achievements;
using Melbetix.Unity;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Config;
using Melbetix.Unity.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.Rendering;
using InControl;
using Melbetix.SuperLucky.Achievements;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Input;
using Melbetix.SuperLucky.QuestSystem;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.Sequences;
using Melbetix.SuperLucky.UserManagement;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Animation;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;

public class GameHook : MonoBehaviour {
	/// <summary>
	/// Picks the bookkeeping branch in LoadNextScene. Reload and LifeLost count as resets. Progress
	/// records play counts and stores checkpoint states. HubTransition unlocks the level's
	/// achievement and remembers the hub. Start bumps profile stats and loads checkpoint save data.
	/// </summary>
	public enum LoadType {
		Progress,
		Reload,
		LifeLost,
		HubTransition,
		Start
	}

	public const string MetaMapLevel = "HubLuckysHouse";
	public const string ScoreScreenLevel = "RewardSequence";
	public const string MetaMapSound = "Metamap_Transition";
	public const float DefaultDemoTime = 30;

	/// <summary>
	/// Static so any component can request a visible cursor without a GameHook reference; the
	/// callback only records the wanted state, and Update applies it.
	/// </summary>
	private static ExistenceLock _cursorVisibilityLock = new ExistenceLock(OnCursorVisibilityLockStateChanged);
	private static bool _desiredCursorVisible = false;
	private static CursorLockMode _desiredCursorLockMode = CursorLockMode.None;

	private Game _game;

	/// <summary>
	/// Raised by Escape in demo or exitOnEscape mode, or by other code; Update clears it before
	/// acting, so each request is handled once.
	/// </summary>
	public bool ShouldExit;

	// If various systems in Unity fuck with the mouse position, use this to adjust
	public Vector2 CursorTopLeftOffset = Vector2.zero;

	private bool _lookingThroughTheEyes;
	private bool _exitingGame;

	/// <summary>
	/// Consumed by the next metamap load, which waits this many extra seconds and then resets it to
	/// zero.
	/// </summary>
	public float ExtraWaitOnDemoReload;

	public static GameHook Instance { get; protected set; }
	public static int StartSceneIndex { get; private set; }

	public Texture2D MouseCursorTexture;

	private PerfLogger mPerfLogger;

	[SerializeField]
	private CameraZone _characterEyeZone;

	private bool _reloadingLevel;
	/// <summary>
	/// Returns false when no instance exists, so static callers need no null check during startup
	/// or teardown.
	/// </summary>
	public static bool ReloadingLevel
	{
		get
		{
			if( Instance != null )
			{
				return Instance._reloadingLevel;
			}
			return false;
		}
	}

	private bool _transitioningToLevel;
	/// <summary>
	/// Reads through the static Instance and returns false when there is none;
	/// NotifyTransitionToLevel sets the flag and the end of LoadNextScene clears it.
	/// </summary>
	public bool TransitioningTolevel
	{
		get
		{
			if( Instance != null )
			{
				return Instance._transitioningToLevel;
			}
			return false;
		}
	}

	private GameObject _pauseScreen;
	private GameObject _controllerMissingScreen;

	/// <summary>
	/// Creates the death screen prefab lazily on first access. `_triedForScreen` allows only one
	/// attempt, so if the prefab lacks UIDeathScreen every later call returns null without
	/// retrying.
	/// </summary>
	public UIDeathScreen DeathScreen
	{
		get
		{
			if( _deathScreen == null && !_triedForScreen )
			{
				_triedForScreen = true;
				var go = GameDB.CreatePrefab( "UI/UIDeathScreen" );
				_deathScreen = go.GetComponent<UIDeathScreen>();
				if( _deathScreen != null )
				{
					_deathScreen.StartIfNotStarted();
				}
			}
			return _deathScreen;
		}
	}

	private UIDeathScreen _deathScreen;
	private bool _triedForScreen;

	public float CurrentTime { get; private set; }

	private LoadType _lastLoadType;
	public LoadType LastLoadType
	{
		get { return _lastLoadType; }
	}

	public PlayerSpawnPoint.SpawnPointDirection SpawnPointDirection { get; set; }

	private float _lastTimePaused;
	/// <summary>
	/// Returns how long the caller should wait for the fade: the screen's FadeDuration plus a 0.1 s
	/// margin (a 0.5 s fade gives 0.6). With no death screen it returns 0, so the caller's wait
	/// collapses.
	/// </summary>
	private float SetDeathScreenState( DeathScreenState state )
	{
		if( DeathScreen != null )
		{
			DeathScreen.SetState( state );
			return DeathScreen.FadeDuration + 0.1f;
		}
		return 0f;
	}

	public void NotifyTransitionToLevel()
	{
		_transitioningToLevel = true;
	}

	public void ResetCurrentTime()
	{
		CurrentTime = 0;
	}

	private void OnDestroy()
	{
		if( _game != null )
		{
			// Lets Game tear down the current level whenever this object goes away, including on
			// scene unload.
			_game.ExitLevel();
		}
	}

	private void OnApplicationQuit()
	{
		Cursor.visible = true;
	}

	private void Awake()
	{
		// Recorded before the duplicate check, so a rejected duplicate still overwrites it with
		// the currently loaded scene index.
		StartSceneIndex = GameScenesInterface.loadedLevel;

		if( Instance != null )
		{
			DebugMelbetix.LogError( "duplicate GameHook instance" );
			// A duplicate destroys itself immediately and returns, so Instance assignment and
			// Game.Init run only for the first hook.
			DestroyImmediate( gameObject );
			return;
		}

		Effect.EnsureInstance();
		Instance = this;
		PersistentSettings.Instance.ApplySettings();
		_game = Game.Instance;
		_game.Init();
	}

	/// <summary>
	/// Renders the main camera into an offscreen target at screen resolution, saves it as a PNG on
	/// the desktop, and shows the file name as a floating score label.
	/// </summary>
	public static void TakeScreenshot()
	{
		int resWidth = Screen.width;
		int resHeight = Screen.height;
		string filename = "LT2_Screenshot_" + DateTime.Now.ToShortDateString() + "." + DateTime.Now.ToLongTimeString() + ".png";
		// Culture-dependent date and time strings can contain slashes, backslashes or colons,
		// which are not valid in file names, so each becomes a dot.
		filename = filename.Replace( '/', '.' );
		filename = filename.Replace( '\\', '.' );
		filename = filename.Replace( ':', '.' );
		
		// Places the label one unit above the player or, with no player, four units in front of
		// the camera.
		Vector3 score_pos = PlayerController.Instance != null
							? PlayerController.Instance.transform.position + Vector3.up
							: CameraMotor.Instance.transform.position + CameraMotor.Instance.transform.forward * 4.0f;
		
		RenderTexture rt = new RenderTexture( resWidth, resHeight, 24 );
		UnityEngine.Camera.main.targetTexture = rt;
		UnityEngine.Camera.main.Render();
		// ReadPixels reads from RenderTexture.active, so the previous active target is saved here
		// and restored right after the read.
		RenderTexture active = RenderTexture.active;		
		RenderTexture.active = rt;
		
		Texture2D screenshot = new Texture2D( rt.width, rt.height );
		screenshot.ReadPixels( new Rect( 0, 0, rt.width, rt.height ), 0, 0 );
		byte[] bytes = screenshot.EncodeToPNG();

		RenderTexture.active = active;

		UnityEngine.Camera.main.targetTexture = null;
		DestroyImmediate( rt );

		Score.Show( filename, score_pos);

		string path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "/";
		System.IO.File.WriteAllBytes( path + filename, bytes );

	}

	/// <summary>
	/// Runs as a coroutine. It registers event handlers, arms the demo timer, adds the perf logger
	/// and checks min spec. In VR camera mode it then polls each frame until the camera motor and
	/// VR camera settings exist before applying the saved gain.
	/// </summary>
	private IEnumerator Start()
	{ 
		Game.AfterLoadLevel();

		ApplicationEvents.Node.RegisterEventHandler<UserControllerDisconnected>( OnControllerDisconnected );
		Melbetix.Unity.Events.GlobalEvents.Node.RegisterEventHandler<CompleteLevelEvent>( e => LoadScoreScreen() );

		if( ConfigUtility.IsBoolSet( "timedDemo" ) )
		{
			float wait_time = GameHook.DefaultDemoTime;
			float fade_duration = 0.75f;
			ConfigUtility.GetValue<float>( "timedDemoFadeDuration", ref fade_duration );
			ConfigUtility.GetValue<float>( "demoTime", ref wait_time );
			// Starts the exit early by the fade length so the fade ends at the demo time: the
			// defaults give 30 − 0.75 = 29.25 s.
			StartCoroutine( ExitAfterDemoTime( wait_time - fade_duration ) );
		}

        if ( ConfigUtility.IsBoolSet( "perfLogger" ) )
		{
			var perf = HelperFunctions.EnsureComponent<PerfLogger>( gameObject );
		}

		GraphicsSettings.Load();
		if( !GraphicsSettings.ValidateCurrentMachineMeetsMinSpec() )
		{
            UIMessage.Show( "Warning", "Your machine" + "\n" + "does not meet" + "\n" + "the min spec" + "\n" + "for running" + "\n" + "this game." );
		}

		if( !GameConfiguration.InVrCameraMode() )
		{
			yield break;
		}

		while( CameraMotor.Instance == null || !CameraMotor.Instance.ReadyToGo || CameraManager.Instance.GetVrCamera() == null || CameraManager.Instance.GetVrCamera().VrCameraActiveSettings == null )
		{
			yield return null;
		}

		CameraManager.Instance.GetVrCamera().VrCameraActiveSettings.GainCameraProportion = PersistentSettings.Instance.CameraGainProportion;
	}

	private IEnumerator ExitAfterDemoTime( float delay )
	{
		yield return new WaitForSecondsRealtime( delay );
		ExitGame();
	}

    public void LoadScene(string newSceneName, LoadType loadType = LoadType.Progress )
	{
		if( loadType == LoadType.HubTransition )
		{
			// Quests are flagged for reload even when the load below is refused because another
			// load is running.
			QuestManager.Instance.ShouldReloadQuests = true;
		}
		if( !_reloadingLevel )
		{
			StartCoroutine( LoadNextScene( newSceneName, loadType ) );
		}
	}

	public void LoadMetamap( bool fromGameOver = false )
	{
		if( !_reloadingLevel )
		{
			StartCoroutine( DoMetamapLevelLoad( fromGameOver ) );
		}
	}
	public void LoadScoreScreen( string nextLevel = null)
	{
		if( !_reloadingLevel )
		{
			StartCoroutine( DoScoreScreenLoad( nextLevel ) );
		}
	}

	public void ExitGame()
	{
		// Repeated requests, such as Escape together with the demo timer, start only one exit
		// routine.
		if( _exitingGame ) return;

		_exitingGame = true;

		StartCoroutine( ExitRoutine() );
	}

	private IEnumerator ExitRoutine()
	{
		float fadeDuration = 0.85f;
		ConfigUtility.GetValue<float>( "exitDemoFadeDuration", ref fadeDuration );

		// Camera and audio fade 0.1 s faster than the wait so both finish before Quit; with the
		// 0.85 s default they fade over 0.75 s. Max keeps the value from going negative.
		var clampedFade = Mathf.Max(fadeDuration - 0.1f, 0f);
		if( CameraMotor.Instance != null ) CameraMotor.Instance.FadeOut( clampedFade );
		MelbetixAudio.StopAll( clampedFade );

		// Unscaled time keeps the exit wait independent of pauses and time-scale modifiers.
		float endTime = Time.unscaledTime + fadeDuration;

		while ( Time.unscaledTime < endTime ) yield return null;
		
		EventLog.Info( "Exiting game." );
		Application.Quit();
	}

	public void CancelLevelLoad()
	{
		if( _reloadingLevel )
		{
			_reloadingLevel = false;
			// Stops every coroutine on this behaviour, including a pending demo timer, not only
			// the load.
			StopAllCoroutines();
			SetDeathScreenState( DeathScreenState.Hidden );
		}
	}
	
	IEnumerator LoadNextScene( string newSceneName, LoadType loadType )
	{
		// Blocks other Load requests and Update's input handling until the fade and bookkeeping
		// are done.
		_reloadingLevel = true;
		_lastLoadType = loadType;

		bool isReset = loadType == LoadType.Reload || loadType == LoadType.LifeLost;
		// A loading screen is shown only for a lost life while lives are actually being deducted;
		// every other load fades out first.
		bool haveLoadingScreen = loadType == LoadType.LifeLost && Game.ShouldPlayerLoseLives();

		if( CameraMotor.Instance != null ) CameraMotor.Instance.Reset();

		if( PrefabPooler.Instance != null ) PrefabPooler.Instance.CleanUpPools();

		bool doFadeOut = !haveLoadingScreen;

		if( doFadeOut )
		{
			MelbetixAudio.PostEvent( "Level_Transition_Fade_Out" );
			MelbetixAudio.PostEvent( "Level_Transition" );

			if( CameraMotor.Instance != null && CameraMotor.Instance.gameObject.activeSelf )
			{
				CameraMotor.Instance.FadeOut( 1.0f );
			}
			// Waits 1.1 s, which is the 1 s camera fade plus a margin.
			yield return new WaitForSecondsRealtime( 1.1f );
		}

		if( isReset )
		{
			if( haveLoadingScreen )
			{
				SetDeathScreenState( loadType == LoadType.Reload
									? DeathScreenState.ShowingReload
									: DeathScreenState.ShowingDefeat );
			}

            if ( !GameConfiguration.IsInHub )
			{
				// Temporary checkpoint states are discarded on a reset outside the hub.
				CheckpointManager.ClearTemporaryStates();
			}

			if( !haveLoadingScreen )
			{
				yield return new WaitForSecondsRealtime( 1.0f );
			}
			else
			{
				// Holds the death screen on screen before the scene work continues.
				yield return new WaitForSecondsRealtime( loadType == LoadType.LifeLost ? 2.5f : 1.0f );
			}
		}

		if( !isReset && loadType == LoadType.Progress )
		{
			// PreviousLevel changes only when moving to a different scene, so reloading the same
			// scene through Progress keeps the earlier value.
			if( newSceneName != SceneUtility.GetSceneName() )
			{
				CheckpointManager.PreviousLevel = SceneUtility.GetSceneName();
	        }
			SuperLuckyRecordManager.Instance.IncrementTimesPlayed( newSceneName );
			SuperLuckyRecordManager.Instance.SerializeModifiedElements();
			// Stores checkpoint states before the scene changes, since the load below replaces the
			// current level.
			CheckpointManager.StoreTemporaryStatesAndClearInstances();
		}

		if( isReset )
		{
			PlayerController.OverrideRespawnEvent = null;
			// A reset drops any override respawn handler and the saved exit position, so the
			// player starts from the level's normal spawn.
			CheckpointManager.ClearExitPosition( newSceneName );
		}

		if( !doFadeOut )
		{
			MelbetixAudio.PostEvent( "Level_Transition_Fade_Out" );
			MelbetixAudio.PostEvent( "Level_Transition" );
			if( CameraMotor.Instance != null )
			{
				// On the loading-screen path the camera fades after the bookkeeping, matched to
				// the death screen's fade when one exists.
				CameraMotor.Instance.FadeOut( _deathScreen != null ? _deathScreen.FadeDuration : 1.0f );
			}
			if( !haveLoadingScreen )
			{
				yield return new WaitForSecondsRealtime( 1.1f );
			}
		}

		if( haveLoadingScreen )
		{
			// Hides the death screen and waits its fade plus 0.1 s.
			yield return new WaitForSecondsRealtime( SetDeathScreenState( DeathScreenState.Hidden ) );
		}

		// Cleared before the asynchronous load starts, so new Load requests and Update handling
		// resume while the scene streams in.
		_reloadingLevel = false;

		if( SuperLuckyRecordManager.Instance != null )
		{
			SuperLuckyRecordManager.Instance.SerializeModifiedElements();
		}

		if( loadType == LoadType.Start )
		{
			if( SuperLuckyRecordManager.Instance != null )
			{
				SuperLuckyRecordManager.Instance.IncrementTimesPlayed( newSceneName );
				SuperLuckyRecordManager.Instance.ProfileStats.TimesPlayed.Increment( 1.0f );
				SuperLuckyRecordManager.Instance.SerializeModifiedElements();
				SuperLuckyRecordManager.Instance.SaveEndOfLevel();
			}

			// Clear everything out so the first checkpoint is valid.
			CheckpointManager.Clear( newSceneName );
			// Clearing before loading save data keeps leftover checkpoints from the previous run
			// out of the first checkpoint.
			CheckpointManager.LoadSaveData( newSceneName );
		}
		else if( loadType == LoadType.HubTransition )
		{
			// Runs before the load, so ActiveLevelName still names the level being left.
			TryUnlockAchievement();

			if( SuperLuckyRecordManager.Instance != null )
			{
				if( GameConfiguration.IsHubScene( newSceneName ) )
				{
					SuperLuckyRecordManager.Instance.ProfileStats.LastVisitedHub.SetValue( newSceneName );
				}
				SuperLuckyRecordManager.Instance.SaveEndOfLevel();
			}
			CheckpointManager.Clear( newSceneName );
		}
		else if( loadType == LoadType.LifeLost )
		{
            if ( SuperLuckyRecordManager.Instance != null && !GameConfiguration.IsInHub )
			{
				SuperLuckyRecordManager.Instance.ClearCheckpointPermanence();
			}
		}
		else if( loadType == LoadType.Reload )
		{
            if ( GameConfiguration.IsInHub )
			{
				SuperLuckyRecordManager.Instance.SaveEndOfLevel();
			}
			CheckpointManager.Clear( newSceneName );
		}

		// Waits for Game's asynchronous load to finish before the follow-up steps.
		yield return StartCoroutine( Game.LoadLevelAsync( newSceneName ) );

		if( !isReset && loadType != LoadType.HubTransition )
		{
			// Half a second after the load, the player's spawn position becomes the first
			// checkpoint, except in red coin mode. Resets and hub transitions skip this step.
			StaticCoroutine.Do( () =>
			{
				if( PlayerController.Instance == null )
				{
					DebugMelbetix.LogError( "New  Level [" + newSceneName + "] does not have a Start Position." );
				}
				else if( Game.ActiveMode as RedCoinModeController == null )
				{
					CheckpointManager.MarkCheckpoint( PlayerController.Instance.transform.position, false );
				}
			}, 0.5f );
		}

		_transitioningToLevel = false;

		Game.UpdateLevelNameInStats();
	}

	void TryUnlockAchievement()
	{
		// Both services are resolved at call time; if either is missing, no achievement is
		// unlocked.
		IWorldMapManager  worldMap = TypeRegistry.Resolve<IWorldMapManager>();
		IAchievementHandler achievement = TypeRegistry.Resolve<IAchievementHandler>();
		if( worldMap != null && achievement != null )
		{
			string currentLevel = CheckpointManager.ActiveLevelName;
			var levelInfo = worldMap.GetLevelInfo( currentLevel );
			if( levelInfo != null && levelInfo.AchievementToUnlockOnCompletion != AchievementId.None )
			{
				var id = AchievementTable.AchievementIdToString( levelInfo.AchievementToUnlockOnCompletion );
				achievement.UnlockAchievement( id );
			}
		}
	}


	/// <summary>
	/// Fills ScoreScreenData for the completed level and saves progress. If the active mode's
	/// LoadScoreScreen returns true, the mode takes over the transition and this coroutine stops.
	/// Otherwise it fades out and loads the score scene, or the configured bootScene if one is set.
	/// </summary>
	IEnumerator DoScoreScreenLoad( string nextLevel )
	{
		string targetLevel = ScoreScreenLevel;
		string bootScene = null;
		if( ConfigUtility.GetValue<string>( "bootScene", ref bootScene ) && !String.IsNullOrEmpty( bootScene ) )
		{
			targetLevel = bootScene;
		}

		_reloadingLevel = true;

		ScoreScreenData scoreScreenData = StaticData.Get<ScoreScreenData>();
		scoreScreenData.LevelName = CheckpointManager.ActiveLevelName;
		scoreScreenData.LevelAfterScoreScreen = nextLevel;
		scoreScreenData.TotalPoints = Score.CurrentScore;
		scoreScreenData.ShouldDoSequence = true;
		scoreScreenData.IsReturnToBook = true;

		bool loadNextScene = true;

		if( SuperLuckyRecordManager.Instance != null )
		{
			SuperLuckyRecordManager.Instance.SaveEndOfLevel();
		}

		if( Game.ActiveMode != null )
		{
			// Loads the current profile's save file, stores the level score in it, lets the mode
			// update the record, and writes it back before any scene change.
			SaveFile saveFile = GameDB.LoadJSONRecord<SaveFile>( PersistentSettings.Instance.CurrentSaveProfile );
			LevelProgressionRecord record = saveFile.GetOrCreateLevelInfo( scoreScreenData.LevelName );
			record.LastScore = scoreScreenData.TotalPoints;
			Game.ActiveMode.OnLevelComplete( record );
			saveFile.SaveToFile();
			loadNextScene = !Game.ActiveMode.LoadScoreScreen( targetLevel );
			if( !loadNextScene )
			{
				yield break;
			}
		}

		if( CameraMotor.Instance != null )
		{
			CameraMotor.Instance.FadeOut( 1.0f );
		}
		yield return new WaitForSecondsRealtime( 1.1f );

		_reloadingLevel = false;

		if( loadNextScene )
		{
			// With one string argument this resolves to the static LoadNextScene overload, which
			// loads synchronously, not to the coroutine.
			LoadNextScene( targetLevel );
		}
	}

	// HAX to work around weird coupling.
	public static void LoadNextScene( string targetLevel )
	{
		// Clears the flag, clears all checkpoints, and loads the target as a single scene. It then
		// destroys the CheckpointManager object so the next scene starts without it.
		if( Instance != null )
		{
			Instance._reloadingLevel = false;
		}
		CheckpointManager.Clear();

		Game.LoadLevel( targetLevel, LoadSceneMode.Single );
		Destroy( CheckpointManager.Instance.gameObject );
	}

	/// <summary>
	/// Fades out for 1.5 s and, after a game over, shows the defeat screen for 3 s. It then hides
	/// the screen, applies any extra demo wait, and loads the metamap or the bootScene override.
	/// </summary>
	IEnumerator DoMetamapLevelLoad( bool fromGameOver  )
	{
		string targetLevel = MetaMapLevel;
		string bootScene = null;
		if( ConfigUtility.GetValue<string>( "bootScene", ref bootScene ) && !String.IsNullOrEmpty( bootScene ) )
		{
			targetLevel = bootScene;
		}

		MelbetixAudio.PostEventAttached( MetaMapSound, transform );

		_reloadingLevel = true;

		if( CameraMotor.Instance != null ) CameraMotor.Instance.FadeOut( 1.0f );

		yield return new WaitForSecondsRealtime( 1.5f );
		if( fromGameOver )
		{
			SetDeathScreenState( DeathScreenState.ShowingDefeat );
			yield return new WaitForSecondsRealtime( 3.0f );
		}

		ScoreScreenData scoreScreenData = StaticData.Get<ScoreScreenData>();

		GameConfiguration.OnLevelLoadStarted();

		yield return new WaitForSecondsRealtime( SetDeathScreenState( DeathScreenState.Hidden ) );

		_reloadingLevel = false;

		if( ExtraWaitOnDemoReload > 0f )
		{
			yield return new WaitForSecondsRealtime( ExtraWaitOnDemoReload );
			ExtraWaitOnDemoReload = 0f;
		}

		yield return Game.LoadLevelAsync( targetLevel );

		Destroy( CheckpointManager.Instance.gameObject );
	}
	
	/// <summary>
	/// Returns true for the metamap scene, the verification scene, or a configured non-empty
	/// bootScene.
	/// </summary>
	public static bool InMetabook()
	{
		var name = SceneUtility.GetSceneName();
		if( name == MetaMapLevel ) return true;
		if( name == "VerificationScene" ) return true;
		string bootScene = null;
		if( ConfigUtility.GetValue<string>( "bootScene", ref bootScene ) && !String.IsNullOrEmpty( bootScene ) )
		{
			return name == bootScene;
		}
		return false;
	}

	void OnControllerDisconnected( UserControllerDisconnected e )
	{
		// Don't do anything if the dialogue is already up.
		if( UiDialogueBox.IsDialogueActive() ) return ;

		UiDialogueBox.ShowDialogue( "controller_disconnect", "generic_confirm", OnControllerDisconnectConfirm );
		// Scales time to 0.0001, which nearly freezes gameplay, and passes the dialogue's active
		// state as the modifier's condition.
		TimeController.AddModifier( this, () => 0.0001f, -1001, UiDialogueBox.IsDialogueActive );
	}

	void OnControllerDisconnectConfirm() 
	{
		var userManager = TypeRegistry.Resolve<IUserManager>();
		// After confirmation, the user manager picks the current input device again.
		userManager.DetermineCurrentDevice();
	}

	void Update()
	{
		// Cursor state is applied every frame, even during loads, so the cursor stays hidden while
		// a gamepad was the last device used.
		_cursorVisibilityLock.CheckLocks();

		Cursor.lockState = _desiredCursorLockMode;
		Cursor.visible = !PlayerInputManager.WasGamepadLastDeviceUsed && _desiredCursorVisible;

		// Set before the reload early return, so shaders using _UnscaledTime keep animating during
		// transitions.
		Shader.SetGlobalFloat( "_UnscaledTime", Time.unscaledTime );
		if( _reloadingLevel ) return;

		if( ConfigUtility.IsBoolSet( "demo" ) || ConfigUtility.IsBoolSet( "exitOnEscape" ) )
		{
			if( UnityEngine.Input.GetKeyDown( KeyCode.Escape ) ) ShouldExit = true;
		}

		if( ShouldExit )
		{
			ShouldExit = false;
			if( ConfigUtility.IsBoolSet( "restartInsteadOfExit" ) )
			{
				// The restartInsteadOfExit config turns an exit request into a return to the
				// metamap.
				LoadMetamap( false );
			}
			else
			{
				ExitGame();
			}
		}

		var showMenu = UIInputManager.ShowMenu;
		if( showMenu.WasPressed )
		{
			// `_lastTimePaused` updates only when a pause screen already exists at the press, and
			// the check below waits 0.5 s after it, which debounces the menu key.
			if( _pauseScreen != null ) _lastTimePaused = Time.time;

			// Pausing needs a live player spawned over a second ago, running simulation, no
			// transition, dialogue, cutscene or open costume screen.
			bool should_show_pause_menu = PlayerController.Instance != null
									&& !PlayerController.Instance.IsDead
									&& Time.time > PlayerController.Instance.LastSpawn + 1.0f
									&& !Game.IsSimulationStopped
									&& Time.time > _lastTimePaused + 0.5f
									&& !_transitioningToLevel
									&& !UiDialogueBox.IsDialogueActive()
									&& !CutsceneSequence.HasActiveCutscene
									&& ( UIScreenCostume.Instance == null || !UIScreenCostume.Instance.gameObject.activeInHierarchy );
			// Also refuses when a pause screen or UIPause already exists, or when in the metabook.
			if( should_show_pause_menu && _pauseScreen == null && FindObjectOfType<UIPause>() == null && !InMetabook() )
			{
				InputManager.ActiveDevice.StopVibration();
				Vector3 pause_menu_pos;
				if( PlayerController.Instance != null )
				{
					pause_menu_pos = PlayerController.Instance.transform.position;
				}
				else if( CameraMotor.Instance != null )
				{
					pause_menu_pos = CameraMotor.Instance.transform.position + CameraMotor.Instance.transform.forward * 10.0f;
				}
				else
				{
					pause_menu_pos = Vector3.zero;
					DebugMelbetix.LogError( "SPAWN POSITION IS ZERO NO PLAYERCONTROLLER OR MOTOR" );
				}
				if( CameraMotor.Instance != null )
				{
					// The menu is raised to camera height, so it appears level with the view
					// whether anchored on the player or in front of the camera.
					pause_menu_pos.y = CameraMotor.Instance.transform.position.y;
				}
				_pauseScreen = GameDB.CreatePrefab( "UI/UIPawsMenu", pause_menu_pos );
			}
		}

		// Delayed work is paused while the pause screen exists or the simulation is stopped.
		bool delayedWorkEnabled = UIPauseScreen.Instance == null && !Game.IsSimulationStopped;
		DelayedWork.SetEnabled( delayedWorkEnabled );

		_game.OnUpdate();

		if( _pauseScreen == null && _controllerMissingScreen == null && !InMetabook() )
		{
			// Play time stops while paused, while the controller screen is up, or in the metabook.
			// Each frame adds at most 1 s, so a long hitch counts as one second.
			CurrentTime += Mathf.Min( Game.SystemDeltaTime, 1f );
		}

		if( GameConfiguration.AllowScreenshots() )
		{
			if( GlobalInputManager.DPadRight.WasPressed || UnityEngine.Input.GetKeyDown( KeyCode.F12 ) )
			{
				TakeScreenshot();
			}
		}
		if( ConfigUtility.IsBoolSet( "debugLevelCompletion" ) )
		{
			if( !InMetabook() )
			{
				if( UnityEngine.Input.GetKeyDown( KeyCode.F11 ) )
				{
					// Debug shortcut that grants 1000 points and jumps straight to the score
					// screen.
					Score.Grant( 1000, Vector3.zero );
					LoadScoreScreen();
				}
			}
		}
	}

	/// <summary>
	/// Each call flips first-person view. It hides or shows all the player's renderers, including
	/// inactive ones, blocks or restores movement, adds or removes the eye camera zone, then warps
	/// the camera and fades it in over 0.25 s.
	/// </summary>
	void ToggleLookingThroughCharacterEyes()
	{
		_lookingThroughTheEyes = !_lookingThroughTheEyes;

		PlayerController player = PlayerController.Instance;

		var renderers = player.transform.gameObject.GetComponentsInChildren<Renderer>( true );
		
		foreach( Renderer r in renderers )
		{
			r.enabled = !_lookingThroughTheEyes;
		}
		
		player.MovementEnabled = ! _lookingThroughTheEyes;
		if( _lookingThroughTheEyes )
		{
			CameraMotor.AddZone( _characterEyeZone );
		}
		else
		{
			CameraMotor.RemoveZone( _characterEyeZone );
		}

		CameraMotor.WarpToTrack();
		HelperFunctions.FadeCamera( CameraMotor.eFadeDirection.In, 0.25f );
	}

	public void PausePerfLogging( bool pause )
	{
		if( mPerfLogger == null ) return;
		mPerfLogger.PauseLogging( pause );
	}

	protected bool IsControllerConnected()
	{
		bool hasController = false;

		String[] controllerNames = Input.GetJoystickNames();
		// Unity can report empty names for disconnected joystick slots, so only a non-empty entry
		// counts as connected.
		for( int i = 0; i < controllerNames.Length; ++i )
		{
			if( !String.IsNullOrEmpty( controllerNames[ i ] ) )
			{
				hasController = true;
				break;
			}
		}
		return hasController;
	}

	public int GuessQualityLevel()
	{
		// The CPU figure is core count times clock in MHz. For example, 4 cores at 3000 MHz gives
		// 12000, which passes the first tier and fails the second, so the result is 2 if memory
		// passes.
		float cpuFlops = SystemInfo.processorCount * SystemInfo.processorFrequency;
		if( SystemInfo.systemMemorySize < 8000 || cpuFlops < 10000 || SystemInfo.graphicsMemorySize < 4000 )
		{
			// A lower number means a more capable machine. Failing any single low threshold of
			// memory, CPU or video memory gives 3.
			return 3;
		}
		else if( SystemInfo.systemMemorySize < 12000 || cpuFlops < 20000 || SystemInfo.graphicsMemorySize < 8000 )
		{
			return 2;
		}
		return 1;
	}

	public static void SetFullscreenCursorVisibility( Component requestingComponent, bool visible )
	{
		if( visible )
		{
			// Locks are keyed by the requesting component, so removing one component's request
			// leaves other requests standing.
			_cursorVisibilityLock.AddLock( requestingComponent );
		}
		else
		{
			_cursorVisibilityLock.RemoveLock( requestingComponent );
		}
	}
	
	static void OnCursorVisibilityLockStateChanged( bool isVisible )
	{
		_desiredCursorVisible = isVisible;
		_desiredCursorLockMode = _desiredCursorVisible ? CursorLockMode.None : CursorLockMode.Locked;

		// In fullscreen the cursor is confined to the window whether or not it is visible,
		// overriding both None and Locked.
		if( Screen.fullScreen )
		{
			_desiredCursorLockMode = CursorLockMode.Confined;
		}
	}
}
