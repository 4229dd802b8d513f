/*
 * Coordinates game modes, a simulation-stopped flag, real frame timing and scene loading through
 * one lazily created instance and a set of static members. Modes are stored with RegisterMode,
 * found with GetMode and switched with SetActiveMode, which calls OnModeLeave on the old mode and
 * OnModeEnter on the new one. Each load runs LoadLevelPremble, which calls BeforeLoadLevel, before
 * the scene changes. AfterLoadLevel runs once the new scene is in, picks a mode through
 * CheckForForcedMode and starts the level. The loading flags, ActiveMode and Teleporting are
 * static, so every load path and caller shares them.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.UserManagement;
using Melbetix.Unity.DataStructures;
using Melbetix.Unity.Diagnostics;
using Melbetix.Unity.Storage;
using Debug = Melbetix.Unity.Debug.DebugMelbetix;
using ILogger = Melbetix.Unity.Diagnostics.ILogger;

public class Game
{
    /// <summary>
    /// Broadcast through ApplicationEvents at the end of BeforeLoadLevel and AfterLoadLevel, so
    /// listeners can react to both edges of a scene change.
    /// </summary>
    public const string BeforeLoadLevelEvent = "before_load_level";
    public const string AfterLoadLevelEvent = "after_load_level";

    /// <summary>
    /// Loaded in Single mode before the target scene, which unloads the current scene first, unless
    /// the target is already loaded or the hack is disabled in GameConfiguration.
    /// </summary>
    const string sceneNameForBlankSceneHack = "BlankScene";
    static Game _instance;
    /// <summary>
    /// The existence of this object is the stopped flag itself; IsSimulationStopped only tests it
    /// for null.
    /// </summary>
    static GameObject _stoppedSimulation;

    private string _lastCompletedLevel = String.Empty;
    /// <summary>
    /// Starts above zero so a delta read before the first OnUpdate is never zero.
    /// </summary>
    private float _realDeltaTime = 0.001f;
    private static bool _userChangedDuringLoading = false;
    private float _lastRealTime = 0;
    /// <summary>
    /// Keys ignore case, so "Normal" and "normal" refer to the same registered mode.
    /// </summary>
    private Dictionary<string, GameModeController> _modesByID =
        new Dictionary<string, GameModeController>(System.StringComparer.OrdinalIgnoreCase);

    public static Game Instance
    {
        get
        {
            // Creation is lazy, but EnsureSetup runs on every access, so each read renders audio
            // and rechecks the configuration.
            if (_instance == null)
            {
                _instance = new Game();
            }

            EnsureSetup();
            return _instance;
        }
    }

    public static bool IsSimulationStopped
    {
        get
        {
            return _stoppedSimulation != null;
        }
    }

    public static float SystemDeltaTime
    {
        get
        {
            return Time.unscaledDeltaTime;
        }
    }

    public static GameModeController ActiveMode
    {
        get;
        private set;
    }

    public static bool IsHardMode
    {
        get
        {
            // Uses an exact, case-sensitive comparison, unlike the mode dictionary, so only an ID
            // of exactly "normal" counts as not hard.
            return ActiveMode != null && ActiveMode.ID != "normal";
        }
    }

    public string LastCompletedLevel
    {
        get
        {
            return _lastCompletedLevel;
        }
    }

    public static bool IsLoadingLevel
    {
        get;
        private set;
    }

    public static void StopSimulation()
    {
        // Repeated calls reuse the existing object, so stopping twice needs only one
        // ResumeSimulation.
        if (_stoppedSimulation == null)
        {
            _stoppedSimulation = new GameObject("_StoppedSimulation");
        }
    }

    public static void ResumeSimulation()
    {
        if (_stoppedSimulation != null)
        {
            UnityEngine.Object.Destroy(_stoppedSimulation);
            // Destroy takes effect later in the frame, but clearing the field makes
            // IsSimulationStopped false immediately.
            _stoppedSimulation = null;
        }
    }

    public static bool DoesItLookLikeAppIsExitingPlayMode
    {
        get
        {
            // Returns false, so EnsureSetup always takes the instantiate branch when no
            // GameConfiguration exists.
            return false;
        }
    }

    public static void EnsureSetup()
    {
        // Any exception is logged and swallowed, so reading Instance never throws from setup.
        try
        {
            AkSoundEngine.RenderAudio();

            if (GameConfiguration.Instance == null)
            {
                if (DoesItLookLikeAppIsExitingPlayMode)
                {
                    Debug.LogError("Tried to EnsureSetup when it looks like the editor is trying to stop playing");
                }
                else
                {
                    // Creates the Setup prefab from Resources, which is expected to provide
                    // GameConfiguration.Instance on later calls.
                    GameObject resourceInstance = UnityEngine.Object.Instantiate(Resources.Load("Setup")) as GameObject;

                    if (resourceInstance != null)
                    {
                        resourceInstance.name = "_Setup";
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Called from BeforeLoadLevel, so the outgoing mode hears about completion before the scene is
    /// replaced.
    /// </summary>
    public static void NotifySceneComplete()
    {
        try
        {
            if (ActiveMode != null)
            {
                ActiveMode.OnSceneComplete();
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }
    }

    public void RegisterMode(GameModeController modeInstance)
    {
        // A null mode or one without an ID is ignored, while a duplicate ID overwrites the earlier
        // registration.
        if (modeInstance == null) return;
        if (String.IsNullOrEmpty(modeInstance.ID)) return;

        _modesByID[modeInstance.ID] = modeInstance;
    }

    public GameModeController GetMode(string id)
    {
        if (String.IsNullOrEmpty(id)) return null;

        GameModeController result;
        // When no entry exists, TryGetValue leaves result null, which SetActiveMode then stores as
        // the active mode.
        _modesByID.TryGetValue(id, out result);
        return result;
    }

    /// <summary>
    /// An unknown id still calls OnModeLeave on the current mode and leaves ActiveMode null.
    /// Passing the current id leaves and re-enters the same mode.
    /// </summary>
    public void SetActiveMode(string id)
    {
        if (ActiveMode != null)
        {
            ActiveMode.OnModeLeave();
        }

        ActiveMode = GetMode(id);

        if (ActiveMode != null)
        {
            ActiveMode.OnModeEnter();
        }
    }

    public bool Init()
    {
        return true;
    }

    public void OnUpdate()
    {
        //Workaround for an iPad issue. For some reason, even with QualitySettings.maxQueuedFrames = 0;
        //our realtimeSinceStartup will be incorrect until the frame we start to process input. So, only 
        //update the real delta time if realtime actually changed.  Otherwise, just leave it alone.
        float realTime = Time.realtimeSinceStartup;

        if (realTime != _lastRealTime)
        {
            // For example, with a last time of 10.000 and a new time of 10.016, the delta becomes
            // 0.016 s. An unchanged value keeps the previous delta.
            _realDeltaTime = realTime - _lastRealTime;
            _lastRealTime = realTime;
        }
    }

    public void CompleteLevel()
    {
        // Records the name of the scene currently loaded, so LastCompletedLevel holds the level
        // being finished.
        _lastCompletedLevel = SceneUtility.GetSceneName();
    }

    public void ClearCompletedLevel()
    {
        _lastCompletedLevel = String.Empty;
    }

    public void ExitLevel()
    {
        // No-op
    }

    static void BeforeLoadLevel()
    {
        // Set before anything else so code run by the steps below already sees a load in progress.
        // AfterLoadLevel clears it.
        IsLoadingLevel = true;
        EventLog.Info("Game.BeforeLoadLevel()");

        ResourceLoader.SetBackgroundLoadingPriority(BackgroundLoadingPriorityMode.LoadNextLevel);

        GameConfiguration.Instance.BeforeLoadLevel();

        if (Melbetix.SuperLucky.Camera.CameraMotor.Instance != null)
        {
            // Clears any camera freeze left from the old scene so it cannot carry over into the
            // new one.
            Melbetix.SuperLucky.Camera.CameraMotor.Instance.FreezeTime = 0;
            Melbetix.SuperLucky.Camera.CameraMotor.Instance.TargetPositionFreezeTime = 0;
        }

        GameConfiguration.OnLevelLoadStarted();
        GameConfiguration.CameraIsMidSceneTransition = true;

        NotifySceneComplete();
        
        Melbetix.Unity.Audio.MelbetixAudio.PostEvent("BeforeLoadLevel");

        ApplicationEvents.Node.SendStringEvent(BeforeLoadLevelEvent);
    }
    
    public static void CheckForForcedMode()
    {
        try
        {
            string modeToForce = null;
            // The forceMode config value overrides the mode only when it is set and not empty.
            if (Melbetix.Unity.Config.ConfigUtility.GetValue("forceMode", ref modeToForce))
            {
                if (!String.IsNullOrEmpty(modeToForce))
                {
                    GameModeController selectedMode = Game.Instance.GetMode(modeToForce);
                    // Compares references, so a forced mode that is already active is not left and
                    // re-entered.
                    if (selectedMode != ActiveMode)
                    {
                        Game.Instance.SetActiveMode(modeToForce);

                        // For example, a forceMode of "hard" with no registered "hard" mode sets
                        // ActiveMode to null and logs here. The check below then falls back to
                        // "normal".
                        if (ActiveMode == null)
                        {
                            Debug.LogError("Failed for force game mode to " + modeToForce);
                        }
                    }
                }
            }
            
            if (ActiveMode == null)
            {
                Game.Instance.SetActiveMode("normal");
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public static void AfterLoadLevel()
    {
        // Both flags are reset before mode selection, so the mode's OnLevelStart sees a finished
        // load.
        IsLoadingLevel = false;
        Teleporting = false;
        
        EventLog.Info("Game.AfterLoadLevel()");

        CheckForForcedMode();
        
        UnderwaterAudioReplacement.AfterLevelLoad();

        string levelLoadedAudioEvent = null;

        try
        {
            if (ActiveMode != null)
            {
                ActiveMode.OnLevelStart();

                // The mode's audio event is skipped inside the metabook. It is posted below only
                // if a CameraMotor exists.
                if (!GameHook.InMetabook() && !String.IsNullOrEmpty(ActiveMode.LevelLoadedAudioEvent))
                {
                    levelLoadedAudioEvent = ActiveMode.LevelLoadedAudioEvent;
                }
            }
            else
            {
                Debug.LogError("No active mode");
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        if (Melbetix.SuperLucky.Camera.CameraMotor.Instance != null && !string.IsNullOrEmpty(levelLoadedAudioEvent))
        {
            Melbetix.Unity.Audio.MelbetixAudio.PostEvent(levelLoadedAudioEvent);
        }

        if (GameHook.Instance != null)
        {
            GameHook.Instance.PausePerfLogging(false);
        }

        Melbetix.Unity.Audio.MelbetixAudio.PostEvent("AfterLoadLevel");

        ApplicationEvents.Node.SendStringEvent(AfterLoadLevelEvent);

        UpdateLevelNameInStats();

        // Restores the priority raised in BeforeLoadLevel.
        ResourceLoader.SetBackgroundLoadingPriority(BackgroundLoadingPriorityMode.Default);
    }

    public static void UpdateLevelNameInStats()
    {
        // No-op
    }

    private static string LoadLevelPremble(string levelName)
    {
        if (GameHook.Instance != null)
        {
            GameHook.Instance.PausePerfLogging(true);
        }

        BeforeLoadLevel();

        Scene currentScene = SceneManager.GetActiveScene();
        string sceneName = currentScene.name;

        // Keeps built and unbuilt scene names consistent. With an active scene "Hub.built", a
        // request for "Forest" becomes "Forest.built".
        if( sceneName.Contains(".built" ) && !levelName.Contains( ".built" ) )
        {
            levelName += ".built";
        }
        return levelName;
    }

    public static void LoadLevel(string levelName, LoadSceneMode loadMode = LoadSceneMode.Single )
    {
        string levelNameToLoad = LoadLevelPremble( levelName );
        EventLog.Info("Loading level: {0}", levelNameToLoad);
        // LoadSceneBundle can return null, so the calls below fall back to the caller's name with
        // ??.
        levelNameToLoad = ResourceLoader.LoadSceneBundle(levelNameToLoad);

        StaticCoroutine.Do(MeasureTimeToLoadScene(levelNameToLoad ?? levelName));

        SceneManager.LoadScene(levelNameToLoad ?? levelName, loadMode);
    
        // The 0.2 s delay lets the scene loaded by LoadScene become active before AfterLoadLevel
        // runs.
        StaticCoroutine.Do(AfterLoadLevel, 0.2f);   // to account for frame delay
    }

    /// <summary>
    /// Shared by every call to LoadLevelAsyncInternal, so only one async load runs at a time.
    /// </summary>
    static bool _loadLevelAsyncInternalIsRunning = false;

    private static IEnumerator LoadLevelAsyncInternal(string levelName, LoadSceneMode loadMode = LoadSceneMode.Single)
    {
        if (_loadLevelAsyncInternalIsRunning)
        {
            // A second load started while one is running exits without loading and without calling
            // AfterLoadLevel.
            Debug.LogErrorFormat("Ignoring LoadLevelAsyncInternal({0}) since we're already loading a level", levelName);
            yield break;
        }

        _loadLevelAsyncInternalIsRunning = true;

        // No loading screen is shown while leaving the Bootstrapper scene or when no loading
        // screen exists.
        var shoudShowLoadingScreen = Melbetix.SuperLucky.Ui.UiLoadingScreen.Instance != null && !String.Equals(SceneManager.GetActiveScene().name, "Bootstrapper", StringComparison.OrdinalIgnoreCase);

        if (shoudShowLoadingScreen)
            yield return Melbetix.SuperLucky.Ui.UiLoadingScreen.Instance.Show();

        yield return StaticCoroutine.Do(LoadSceneAsync( levelName, loadMode ));

        yield return null;

        // Cleared before AfterLoadLevel, so a load started from AfterLoadLevel handlers is not
        // rejected.
        _loadLevelAsyncInternalIsRunning = false;

        AfterLoadLevel();
    }

    private static IEnumerator LoadSceneAsync(string levelName, LoadSceneMode loadMode = LoadSceneMode.Single)
    {
        //Get things ready for loading, track.
        string actualLevelName = LoadLevelPremble(levelName);

        EventLog.Info("Loading level async, named: {0}", actualLevelName);

        // Skipped when the target scene is already loaded, since the blank scene would unload it.
        if (!ResourceLoader.IsSceneAlreadyLoaded(actualLevelName) && !GameConfiguration.DisableBlankSceneLoadingHack)
        {
            yield return LoadSceneAndActivateAsync(sceneNameForBlankSceneHack, LoadSceneMode.Single, forBlankSceneHack: true);
        }

        yield return LoadSceneAndActivateAsync(actualLevelName, loadMode, forBlankSceneHack: false);

        if (Melbetix.SuperLucky.Ui.UiLoadingScreen.Instance != null)
        {
            Melbetix.SuperLucky.Ui.UiLoadingScreen.Instance
                .HandleSceneFinishedLoading(GameConfiguration.OnLoadingScreenComplete);
        }
    }

    static IEnumerator LoadSceneAndActivateAsync(string actualLevelName, LoadSceneMode loadMode, bool forBlankSceneHack)
    {
        // Set for each of the two loads, so it is true only during the blank-scene step.
        GameConfiguration.IsLoadingBlankScene = forBlankSceneHack;
        actualLevelName = ResourceLoader.LoadSceneBundle(actualLevelName) ?? actualLevelName;

        if (!forBlankSceneHack)
        {
            StaticCoroutine.Do(MeasureTimeToLoadScene(actualLevelName));
        }

        AsyncOperation op = SceneManager.LoadSceneAsync(actualLevelName, loadMode);

        // With activation held back, Unity stops progress at 0.9 until it is allowed, which is
        // what the loop waits for.
        op.allowSceneActivation = false;
        while (op.progress < 0.9f)
        {
            yield return new WaitForEndOfFrame();
        }

        if (Melbetix.SuperLucky.Ui.UiLoadingScreen.Instance != null && !forBlankSceneHack)
        {
            // Lets the loading screen finish its part before the scene activates. This does not
            // happen for the blank scene.
            yield return Melbetix.SuperLucky.Ui.UiLoadingScreen.Instance.HandleSceneActivating(GameConfiguration.OnLoadingScreenComplete);
        }

        op.allowSceneActivation = true;

        while (!op.isDone)
        {
            yield return null;
        }

        yield return new WaitForEndOfFrame();

        // Runs only after the new scene is fully active, so the previous scene's bundle is no
        // longer in use.
        ResourceLoader.CleanUpPreviousSceneBundle();

        // Collecting before and after UnloadUnusedAssets releases managed references first, so
        // more assets count as unused.
        GC.Collect();
        yield return Resources.UnloadUnusedAssets();
        GC.Collect();
    }
    
    public static IEnumerator MeasureTimeToLoadScene(string sceneName)
    {
        // Times a span of three end-of-frame waits after the load call.
        System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
        stopwatch.Start();
        for (int x = 1; x <= 3; ++x)
        {
            yield return new WaitForEndOfFrame();
        }
        stopwatch.Stop();
    }

    private static string LevelIndexToLevelName(int index)
    {
        // An index past the last scene logs and returns null. Both callers then abort without
        // loading.
        if (index >= GameScenesInterface.sceneCountInBuildSettings)
        {
            Debug.LogErrorFormat("GameScenesInterface doesn't define a scene for buildIndex {0}", index);
            return null;
        }

        string scenePath = GameScenesInterface.GetScenePathByBuildIndex(index);
        if (scenePath == null)
        {
            Debug.LogErrorFormat("Failed to get scene path for buildIndex {0}", index);
            return null;
        }

        return scenePath;
    }

    public static IEnumerator LoadNextLevelAsync()
    {
        // Defers the load until ResourceLoader has finished loading all assets.
        while (ResourceLoader.IsStillLoadingAllAssets)
        {
            yield return null;
        }

        int buildIndex = GameScenesInterface.loadedLevel;

        EventLog.Info("Loading next level after index {0} ({1})",
            buildIndex,
            GameScenesInterface.GetScenePathByBuildIndex(buildIndex));

        // With loadedLevel 3 this loads build index 4. From the last index the lookup fails and
        // nothing loads.
        yield return LoadLevelAsync(buildIndex + 1);
    }

    public static void LoadLevel(int index)
    {
        string levelName = LevelIndexToLevelName(index);
        if (levelName == null) return;

        EventLog.Info("Loading level index {0} ({1})", index, levelName);

        LoadLevel(levelName, LoadSceneMode.Single);
    }

    public static IEnumerator LoadLevelAsync(int index)
    {
        string scenePath = LevelIndexToLevelName(index);
        if (scenePath == null) yield break;

        yield return StaticCoroutine.Do(LoadLevelAsyncInternal(scenePath));
    }

    public static IEnumerator LoadLevelAsync(string sceneName)
    {
        yield return StaticCoroutine.Do(LoadLevelAsyncInternal(sceneName));
    }

    public static bool ShouldPlayerLoseLives()
    {
        // The demo flag always prevents life loss. Without an active mode lives are lost, and
        // otherwise the mode decides.
        return !Melbetix.Unity.Config.ConfigUtility.IsBoolSet("demo") &&
            (ActiveMode == null || ActiveMode.CanLoseLifeOnPlayerDeath());
    }
    
    public static void UserChangedDuringLoading()
    {
        _userChangedDuringLoading = true;
    }

    public static bool CheckUserChangedDuringLoading()
    {
        // Fires on an explicit user change, or when nobody is logged in while a player exists. The
        // flag is cleared so the title screen is loaded only once.
        if (_userChangedDuringLoading ||
            (!UserStateManager.IsUserLoggedIn() && PlayerController.Instance != null))
        {
            _userChangedDuringLoading = false;

            Debug.LogError("Loading TitleScreen For User Changed");
            StaticCoroutine.Do(LoadTitleScreenAsync());
            return true; //This means the level that's being loaded (or current level) needs NOT do anything
        }
        return false;
    }
    
    private static IEnumerator LoadTitleScreenAsync()
    {
        // Calls LoadSceneAsync directly, so this path shows no loading screen and ignores the
        // running-load guard.
        yield return StaticCoroutine.Do(LoadSceneAsync("TitleScreen"));
        yield return null;
        AfterLoadLevel();
    }

    /// <summary>
    /// Reset to false by every AfterLoadLevel call.
    /// </summary>
    public static bool Teleporting = false;

}
