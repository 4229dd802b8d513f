// The game's setup, on the Setup prefab and kept across scenes: the active level's settings, scene-load, pause and window
// events, hub and VR flags, command-line switches, shared-trigger signal states, frame-rate and memory figures, and the
// game's services, created here and handed to TypeRegistry under each of their interfaces.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using I2.Loc;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Config;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.Telemetry;
using Melbetix.Unity.Config;
using Melbetix.Unity.Events;
using Melbetix.Unity.Storage;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.VR;

namespace Melbetix.SuperLucky.Global
{
    /// <summary>
    /// Only one instance is kept: a later copy destroys its own object in Awake, and OnDestroy
    /// clears the static Instance only when this object holds it. As an ISignalListener it records
    /// the shared-trigger signals that HasSignalState later reads.
    /// </summary>
    public class GameConfiguration : MonoBehaviour, ISignalListener
    {
        public const float ViewportAspectRatio = 16f / 9f;

        /// <summary>
        /// The order of this list matters: RegisteredServices is a static set, so the first class
        /// here that implements a given interface claims it, and any later class with the same
        /// interface is skipped for that interface.
        /// </summary>
        [Tooltip("Full names of the service classes to create at start; each is registered under every game interface it implements.")]
        public List<string> Services = new List<string>
        {
            "Melbetix.SuperLucky.Global.EntityManager",
            "Melbetix.SuperLucky.Achievements.SteamAchievementHandler",
            "Melbetix.SuperLucky.WorldMap.WorldMapManager",
            "Melbetix.SuperLucky.StatTracking.StatTracker",
            "Melbetix.SuperLucky.UserManagement.Steam.SteamUserManager",
            "Melbetix.SuperLucky.Storage.Steam.SteamStorageManager",
            "Melbetix.SuperLucky.DownloadableContent.Steam.SteamDownloadableContentManager",
            "Melbetix.PlatformLifecycle.StandaloneLifecycleManager"
        };

        public string BuildId = "dev";
        public bool IsRestrictedSKU;
        public bool DisableProjectileSpawners;

        /// <summary>
        /// Static, so it outlives any one GameConfiguration; nothing shown ever removes an entry,
        /// so an interface added here is not registered again.
        /// </summary>
        private static readonly HashSet<Type> RegisteredServices = new HashSet<Type>();
        /// <summary>
        /// Set by OnApplicationQuit and reset in Awake; IsGameReallyRunning reads it.
        /// </summary>
        private static bool _quitting;
        /// <summary>
        /// Static so the static OnLevelLoadStarted can set it even when no Instance exists yet.
        /// </summary>
        private static float _levelLoadStartTime;

        /// <summary>
        /// Last value sent for each trigger name; a name never sent counts as off in
        /// HasSignalState.
        /// </summary>
        private readonly Dictionary<string, float> _signals = new Dictionary<string, float>();
        private readonly LevelColliderRendererMap _colliderRendererMap = new LevelColliderRendererMap();
        /// <summary>
        /// Scenes seen at the last change, in SceneManager order; LateUpdate compares them index by
        /// index to notice a change.
        /// </summary>
        private readonly List<UnityEngine.SceneManagement.Scene> _loadedScenes = new List<UnityEngine.SceneManagement.Scene>();
        private bool _paused;
        /// <summary>
        /// Last known screen size; Update compares against it each frame to raise OnWindowResized
        /// once per change.
        /// </summary>
        private int _screenWidth;
        private int _screenHeight;
        /// <summary>
        /// MeasureFrame's one-second window of real time: elapsed seconds, frame count and longest
        /// frame in milliseconds.
        /// </summary>
        private float _windowTime;
        private int _windowFrames;
        private float _windowMaxFrame;
        /// <summary>
        /// Running sum and sample count for AvgMemoryUsage; both are cleared when a level load
        /// starts.
        /// </summary>
        private long _memoryTotal;
        private int _memorySamples;
        private int _deaths;
        private bool _pausedThisLevel;
        /// <summary>
        /// The player whose "player_died" event is counted, so the handler is added once per
        /// PlayerController object.
        /// </summary>
        private PlayerController _trackedPlayer;

        public static GameConfiguration Instance { get; private set; }

        public static event Action OnAllScenesLoaded;
        public static event Action<bool> OnPauseStateChanged;
        public static event Action OnWindowResized;

        public static bool CameraIsMidSceneTransition { get; set; }
        public static bool IsLoadingBlankScene { get; set; }

        // True from the frame a scene finished loading until the next one.
        public static bool HasJustLoadedScene { get; private set; }

        public static bool IsGameReallyRunning
        {
            // False before Awake, after OnDestroy clears Instance, and once the application begins
            // quitting.
            get { return Instance != null && !_quitting; }
        }

        // Levels load by way of the blank scene only when the build has one.
        public static bool DisableBlankSceneLoadingHack
        {
            // GetBuildIndexByScenePath gives a negative index when the scene is not in the build,
            // so this is true exactly when "BlankScene" is missing.
            get { return SceneUtility.GetBuildIndexByScenePath("BlankScene") < 0; }
        }

        public static bool IsInHub
        {
            get
            {
                LevelSettings level = Instance != null ? Instance.ActiveLevelSettings : null;
                // A registered LevelSettings decides by its level type; without one, the active
                // scene's name decides through IsHubScene.
                return level != null ? level.TypeOfLevel == LevelSettings.LevelType.Hub : IsHubScene(SceneManager.GetActiveScene().name);
            }
        }

        public LevelSettings ActiveLevelSettings { get; private set; }

        public LevelColliderRendererMap ActiveLevelColliderRendererMap
        {
            get { return _colliderRendererMap; }
        }

        public float CurrentFps { get; private set; }
        public float MinFps { get; private set; }
        public float CurrentMaxFrame { get; private set; }
        public long AvgMemoryUsage { get; private set; }
        public long MaxMemoryUsage { get; private set; }

        public long TotalMemoryReserved
        {
            // Bytes committed by the managed heap, not the process's total memory.
            get { return GC.GetGCMemoryInfo().TotalCommittedBytes; }
        }

        public float TargetFps
        {
            // Unity reports a non-positive targetFrameRate when none is set; that case is treated
            // as 60, so TargetFrameMs is then 1000 / 60 ≈ 16.67.
            get { return Application.targetFrameRate > 0 ? Application.targetFrameRate : 60f; }
        }

        public float TargetFrameMs
        {
            get { return 1000f / TargetFps; }
        }

        public float TimeSinceLastLevelLoad
        {
            // Uses real time, so pauses and timeScale changes still count toward it.
            get { return Time.realtimeSinceStartup - _levelLoadStartTime; }
        }

        public static bool IsHubScene(string sceneName)
        {
            // Case-insensitive substring test: "World1_hub_Main" counts as a hub; null or empty
            // never does.
            return !string.IsNullOrEmpty(sceneName) && sceneName.IndexOf("_Hub", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool IsLoadingLevel()
        {
            return global::Game.IsLoadingLevel;
        }

        public static bool CheckForCommandLineArg(string arg)
        {
            // Whole-argument match ignoring case: "-VR" matches "-vr", but "-vr=1" does not.
            return Environment.GetCommandLineArgs().Any(a => string.Equals(a, arg, StringComparison.OrdinalIgnoreCase));
        }

        public static bool CalculateShouldBeInVR()
        {
            return CheckForCommandLineArg("-vr");
        }

        public static bool InVrCameraMode()
        {
            // Both the VR subsystem must be enabled and "-vr" given on the command line.
            return VRSettings.enabled && CalculateShouldBeInVR();
        }

        public static bool AllowScreenshots()
        {
            return CheckForCommandLineArg("-AllowScreenshots");
        }

        public static List<string> GetSupportedLanguages()
        {
            return new List<string>(LocalizationManager.GetAllLanguages());
        }

        // Whether the named shared-trigger signal is currently on (above zero) or off, as the state asks.
        public static bool HasSignalState(SharedTriggerable.SignalState state)
        {
            float value;
            // No Instance or no entry for the name reads as off, so a state asking for off then
            // matches. Example: a stored 0.5 with State true gives true; a stored 0 with State
            // true gives false.
            bool on = Instance != null && Instance._signals.TryGetValue(state.Name, out value) && value > 0f;
            return on == state.State;
        }

        // Letterboxes or pillarboxes the camera to the game's aspect ratio.
        public static void UpdateCameraRect(UnityEngine.Camera camera)
        {
            // A zero screen height falls back to the target ratio, which takes the else branch and
            // gives the full rect.
            float screenAspect = Screen.height > 0 ? (float)Screen.width / Screen.height : ViewportAspectRatio;
            if (screenAspect > ViewportAspectRatio)
            {
                // Wider screen, bars at the sides: at 2560x1080 the aspect is about 2.37, width =
                // 1.778 / 2.37 ≈ 0.75, and x = 0.125.
                float width = ViewportAspectRatio / screenAspect;
                camera.rect = new Rect((1f - width) * 0.5f, 0f, width, 1f);
            }
            else
            {
                // Taller screen, bars top and bottom: at 4:3 the aspect is 1.333, height = 0.75,
                // and y = 0.125.
                float height = screenAspect / ViewportAspectRatio;
                camera.rect = new Rect(0f, (1f - height) * 0.5f, 1f, height);
            }
        }

        public static void OnLevelLoadStarted()
        {
            // Starts the per-level counters afresh; MinFps of zero tells MeasureFrame to take the
            // next window's rate as the new minimum.
            _levelLoadStartTime = Time.realtimeSinceStartup;
            HasJustLoadedScene = false;
            if (Instance != null)
            {
                Instance._deaths = 0;
                Instance._pausedThisLevel = false;
                Instance.MinFps = 0f;
                Instance._memorySamples = 0;
                Instance._memoryTotal = 0;
                Instance.MaxMemoryUsage = 0;
            }
        }

        public static void OnLoadingScreenComplete()
        {
            CameraIsMidSceneTransition = false;
        }

        public void RegisterLevelSettings(LevelSettings settings)
        {
            ActiveLevelSettings = settings;
        }

        public void BeforeLoadLevel()
        {
            // Drops the outgoing active scene's collider-renderer entries before the load replaces
            // it.
            _colliderRendererMap.RemoveSceneFromMap(SceneManager.GetActiveScene());
        }

        public IEnumerator LoadAssetsAsyncRoutine()
        {
            // Makes sure the effect instance exists, waits one frame, then polls ResourceLoader
            // every frame until all assets are in.
            Effect.EnsureInstance();
            yield return null;
            while (ResourceLoader.IsStillLoadingAllAssets)
            {
                yield return null;
            }
        }

        public void SendLevelEnd(string exitStatus)
        {
            SuperLuckyRecordManager records = SuperLuckyRecordManager.Instance;
            // Without record stats there are no coin or point totals, so no level-end event is
            // sent.
            if (records == null || records.LevelStats == null)
            {
                return;
            }
            var levelEnd = new TelemetryClientWrapper.LevelEndEvent();
            // Deaths come from the "player_died" handler added in Update and the pause flag from
            // Update; both reset in OnLevelLoadStarted.
            levelEnd.SetValues(_deaths, TimeSinceLastLevelLoad, exitStatus, _pausedThisLevel,
                records.LevelStats.TotalCoins.GetIntValue(), records.LevelStats.TotalPoints.GetIntValue());
            TelemetryClientWrapper.FireEvent(levelEnd);
        }

        public void ExitGame()
        {
            Application.Quit();
        }

        void ISignalListener.SendSignal(string triggerName, float signal)
        {
            // Overwrites, so only the latest signal per trigger name is kept.
            _signals[triggerName] = signal;
        }

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                // The duplicate removes its whole object and returns before it can register
                // services or listeners a second time.
                Destroy(gameObject);
                return;
            }
            Instance = this;
            _quitting = false;
            // The root is kept, so the whole Setup hierarchy survives scene loads, not just this
            // object.
            DontDestroyOnLoad(transform.root.gameObject);
            SharedTrigger.RegisterGlobalSignalListener(this);
            RegisterServices();
            GameScenesInterface.Initialize(false);
            // Baseline for TimeSinceLastLevelLoad until the first OnLevelLoadStarted.
            _levelLoadStartTime = Time.realtimeSinceStartup;
            _screenWidth = Screen.width;
            _screenHeight = Screen.height;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void OnApplicationQuit()
        {
            _quitting = true;
        }

        private void Update()
        {
            // Paused while the simulation is stopped or timeScale is zero or below;
            // OnPauseStateChanged fires only when this value flips.
            bool paused = global::Game.IsSimulationStopped || Time.timeScale <= 0f;
            if (paused != _paused)
            {
                _paused = paused;
                // Stays true for the rest of the level once any pause is seen, until
                // OnLevelLoadStarted clears it.
                _pausedThisLevel |= paused;
                if (OnPauseStateChanged != null)
                {
                    OnPauseStateChanged(paused);
                }
            }
            if (Screen.width != _screenWidth || Screen.height != _screenHeight)
            {
                _screenWidth = Screen.width;
                _screenHeight = Screen.height;
                if (OnWindowResized != null)
                {
                    OnWindowResized();
                }
            }
            PlayerController player = PlayerController.Instance;
            // A new PlayerController object, such as one made after a reload, gets its own death
            // handler; the same object is not handled twice.
            if (player != null && player != _trackedPlayer)
            {
                _trackedPlayer = player;
                player.Events.RegisterEventHandler("player_died", () => _deaths++);
            }
            MeasureFrame();
        }

        // Scenes that finished loading this frame: their objects have had Awake and Start, so listeners are in place.
        private void LateUpdate()
        {
            // While any scene is still loading nothing is rebuilt and HasJustLoadedScene stays
            // false.
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                if (!SceneManager.GetSceneAt(i).isLoaded)
                {
                    HasJustLoadedScene = false;
                    return;
                }
            }
            // A change is a different scene count or a different scene at any index, so reordering
            // also counts.
            bool changed = SceneManager.sceneCount != _loadedScenes.Count;
            for (int i = 0; !changed && i < SceneManager.sceneCount; i++)
            {
                changed = SceneManager.GetSceneAt(i) != _loadedScenes[i];
            }
            // True only on the frame the change is found; the next frame matches the stored list
            // and sets it false.
            HasJustLoadedScene = changed;
            if (!changed)
            {
                return;
            }
            // Scenes from the previous set that are no longer loaded lose their entries in the
            // collider-renderer map.
            foreach (var gone in _loadedScenes.Where(s => !s.isLoaded))
            {
                _colliderRendererMap.RemoveSceneFromMap(gone);
            }
            var now = new List<UnityEngine.SceneManagement.Scene>();
            for (int i = 0; i < SceneManager.sceneCount; i++)
            {
                var scene = SceneManager.GetSceneAt(i);
                // Only scenes not in the previous set are mapped, so scenes that stay loaded are
                // not rebuilt.
                if (!_loadedScenes.Contains(scene))
                {
                    _colliderRendererMap.BuildColliderRendererMap(scene);
                }
                now.Add(scene);
            }
            _loadedScenes.Clear();
            _loadedScenes.AddRange(now);
            // While the blank scene loads the list is still updated but the event is held back, so
            // that set of scenes never raises it.
            if (!IsLoadingBlankScene && OnAllScenesLoaded != null)
            {
                OnAllScenesLoaded();
            }
        }

        // Frame rate over each second of real time, the longest frame in it, and memory in use since the level loaded.
        private void MeasureFrame()
        {
            float frame = Time.unscaledDeltaTime;
            _windowTime += frame;
            _windowFrames++;
            _windowMaxFrame = Mathf.Max(_windowMaxFrame, frame * 1000f);
            // Example: 60 frames of about 16.7 ms fill one second, giving CurrentFps = 60 / 1.0 =
            // 60, and the window starts over.
            if (_windowTime >= 1f)
            {
                CurrentFps = _windowFrames / _windowTime;
                // Lowest one-second rate since the level load started.
                MinFps = MinFps <= 0f ? CurrentFps : Mathf.Min(MinFps, CurrentFps);
                CurrentMaxFrame = _windowMaxFrame;
                _windowTime = 0f;
                _windowFrames = 0;
                _windowMaxFrame = 0f;
            }
            // Sampled every frame without forcing a collection; the average uses integer division.
            long memory = GC.GetTotalMemory(false);
            _memoryTotal += memory;
            _memorySamples++;
            AvgMemoryUsage = _memoryTotal / _memorySamples;
            MaxMemoryUsage = Math.Max(MaxMemoryUsage, memory);
        }

        private void RegisterServices()
        {
            // Reflection is used because the interface type is only known at run time, so the
            // generic Register is closed over each contract.
            MethodInfo register = typeof(TypeRegistry).GetMethod("Register");
            foreach (string name in Services)
            {
                // Searches every loaded assembly and takes the first one that defines the full
                // name.
                Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
                if (type == null)
                {
                    UnityEngine.Debug.LogError("GameConfiguration: no service class " + name);
                    continue;
                }
                object service = null;
                foreach (Type contract in type.GetInterfaces())
                {
                    // Only interfaces in a namespace starting with "Melbetix" that are not already
                    // taken; a class whose interfaces are all taken is never created.
                    if (contract.Namespace == null || !contract.Namespace.StartsWith("Melbetix") || !RegisteredServices.Add(contract))
                    {
                        continue;
                    }
                    // Created at most once per class and shared by every interface it claims.
                    service = service ?? CreateService(type);
                    register.MakeGenericMethod(contract).Invoke(null, new[] { service });
                }
            }
        }

        // A component service lives on the Setup object; any other is built with its fewest-argument constructor and defaults.
        private object CreateService(Type type)
        {
            if (typeof(Component).IsAssignableFrom(type))
            {
                // Reuses a component of that type on this object or its children, otherwise adds
                // one to this object.
                Component existing = GetComponentInChildren(type);
                return existing != null ? existing : gameObject.AddComponent(type);
            }
            // Picks the constructor with the fewest parameters; each parameter takes its default
            // value or null, and First throws when the class has no public constructor.
            ConstructorInfo constructor = type.GetConstructors().OrderBy(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => p.HasDefaultValue ? p.DefaultValue : null).ToArray());
        }
    }
}
