// Stand-in for UnityEngine's Time, Debug, Application, PlayerPrefs, Screen, Input and the inspector attributes (Unity engine).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        static float fixedStepDeltaTime;
        static bool inFixedStep;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; private set; }
        public static float time { get; private set; }
        public static float fixedTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Returns the unsmoothed deltaTime in this stub, unlike Unity, which smooths it over
        /// recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        internal static float FrameStep { get; set; } = 1f / 60f;
        internal static float levelLoadTime;
        static float scaledDeltaTime;

        public static float deltaTime
        {
            get { return inFixedStep ? fixedStepDeltaTime : scaledDeltaTime; }
        }

        internal static void Reset()
        {
            timeScale = 1f;
            frameCount = 0;
            time = fixedTime = unscaledTime = realtimeSinceStartup = levelLoadTime = 0f;
            scaledDeltaTime = unscaledDeltaTime = 0f;
        }

        internal static void BeginFrame()
        {
            frameCount++;
            // Every frame lasts exactly FrameStep (1/60 s by default) in this stub, unlike Unity,
            // which measures the real duration of each frame, so time advances identically on
            // every run.
            unscaledDeltaTime = FrameStep;
            scaledDeltaTime = Mathf.Min(FrameStep, maximumDeltaTime) * timeScale;
            unscaledTime += unscaledDeltaTime;
            // Advances by the fixed frame step rather than by the wall clock Unity reads, so after
            // Reset it stays equal to unscaledTime.
            realtimeSinceStartup += unscaledDeltaTime;
            time += scaledDeltaTime;
        }

        internal static void BeginFixedStep()
        {
            fixedTime += fixedDeltaTime;
            fixedStepDeltaTime = fixedDeltaTime;
            inFixedStep = true;
        }

        internal static void EndFixedStep()
        {
            inFixedStep = false;
        }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        public static bool isDebugBuild
        {
            // Always true in this stub, unlike Unity, which gives true only in the editor and in
            // development builds.
            get { return true; }
        }

        static void Write(LogType type, object message)
        {
            string line = (type == LogType.Log ? "" : "[" + type + "] ") + message;
            Engine.Log.Add(line);
            Console.WriteLine(line);
        }

        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        /// <summary>
        /// The context object is dropped here, as in the other overloads that take one, unlike
        /// Unity, which uses it to select the object when the console message is clicked.
        /// </summary>
        public static void Log(object message, Object context)
        {
            Write(LogType.Log, message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write(LogType.Warning, string.Format(format, args));
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args));
        }

        public static void LogErrorFormat(Object context, string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception);
        }

        public static void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception);
        }

        /// <summary>
        /// Draws nothing in this stub, and neither does DrawRay below, unlike Unity, which draws
        /// them in the Scene view and, with gizmos on, in the Game view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true)
        {
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        XboxOne = 27,
        Switch = 32
    }

    public static class Application
    {
        internal static string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Melbetix", "SuperLucky");
        internal static string StreamingAssetsFolder = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static RuntimePlatform platform
        {
            // Fixed at WindowsPlayer whatever the host system is, unlike Unity, which reports the
            // platform actually running.
            get { return RuntimePlatform.WindowsPlayer; }
        }

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(DataFolder);
                return DataFolder;
            }
        }

        public static string streamingAssetsPath
        {
            get { return StreamingAssetsFolder; }
        }

        public static string dataPath
        {
            // The executable's own folder in this stub, unlike a Unity Windows player, which
            // returns its <executable>_Data folder.
            get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static void Quit()
        {
            Engine.QuitRequested = true;
        }

        public static string productName
        {
            get { return "SuperLucky"; }
        }

        public static string version
        {
            get { return "1.0"; }
        }

        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            return SceneManagement.SceneManager.LoadSceneAsync(levelName);
        }

        public static AsyncOperation LoadLevelAsync(int index)
        {
            return SceneManagement.SceneManager.LoadSceneAsync(index);
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    // In this stub the values live in a JSON file in the persistent data folder,
                    // read once on first access and written only by Save, unlike a Unity Windows
                    // player, which keeps them in the registry.
                    values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : new Dictionary<string, object>();
                }
                return values;
            }
        }

        internal static void Unload()
        {
            values = null;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
        }

        public static void DeleteAll()
        {
            Values.Clear();
        }

        public static void Save()
        {
            if (values != null)
            {
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object v;
            return Values.TryGetValue(key, out v) && !(v is string) ? Convert.ToInt32(v) : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            object v;
            return Values.TryGetValue(key, out v) && !(v is string) ? Convert.ToSingle(v) : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object v;
            return Values.TryGetValue(key, out v) && v is string s ? s : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }
        public static bool fullScreen { get; set; }

        static Screen()
        {
            Reset();
        }

        // A fresh start: the player's default full-screen 1920x1080.
        internal static void Reset()
        {
            SetResolution(1920, 1080, true);
        }

        public static Resolution currentResolution
        {
            // The refresh rate is fixed at 60 and the resolutions below are a fixed list of three
            // sizes, unlike Unity, which reports what the display supports.
            get { return new Resolution { width = width, height = height, refreshRate = 60 }; }
        }

        public static Resolution[] resolutions
        {
            get
            {
                return new[] { new Resolution { width = 1280, height = 720, refreshRate = 60 }, new Resolution { width = 1600, height = 900, refreshRate = 60 },
                    new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            // preferredRefreshRate is ignored in this stub, unlike Unity, which uses it when going
            // full screen.
            SetResolution(width, height, fullscreen);
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    // What the scene file's "input" entries press on which frames; read by Input and by the InControl replacement.
    internal static class InputState
    {
        internal struct Entry
        {
            public string Name;
            public int Frame;
            public int Frames;
            public float Value;
            public Vector3? Mouse;
        }

        internal static readonly List<Entry> Schedule = new List<Entry>();

        // Where the latest mouse entry up to this frame moved the mouse.
        internal static Vector3 MousePosition
        {
            get { return Schedule.Where(e => e.Mouse.HasValue && e.Frame <= Time.frameCount).OrderBy(e => e.Frame).Select(e => e.Mouse.Value).LastOrDefault(); }
        }

        static IEnumerable<Entry> Active(string name, int frame)
        {
            return Schedule.Where(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase) && e.Frame <= frame && frame < e.Frame + e.Frames);
        }

        internal static bool Held(string name)
        {
            return Active(name, Time.frameCount).Any();
        }

        internal static bool Down(string name)
        {
            return Held(name) && !Active(name, Time.frameCount - 1).Any();
        }

        internal static bool Up(string name)
        {
            return !Held(name) && Active(name, Time.frameCount - 1).Any();
        }

        internal static float Axis(string name)
        {
            return Active(name, Time.frameCount).Select(e => e.Value).FirstOrDefault();
        }

        internal static bool AnyHeld()
        {
            return Schedule.Any(e => e.Frame <= Time.frameCount && Time.frameCount < e.Frame + e.Frames);
        }
    }

    public static class Input
    {
        public static Vector3 mousePosition
        {
            get { return InputState.MousePosition; }
        }

        public static bool anyKey
        {
            get { return InputState.AnyHeld(); }
        }

        public static bool GetKey(KeyCode key)
        {
            return InputState.Held(key.ToString());
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return InputState.Down(key.ToString());
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return InputState.Up(key.ToString());
        }

        public static bool GetKey(string name)
        {
            return InputState.Held(name);
        }

        public static bool GetKeyDown(string name)
        {
            return InputState.Down(name);
        }

        public static bool GetButton(string buttonName)
        {
            return InputState.Held(buttonName);
        }

        public static bool GetButtonDown(string buttonName)
        {
            return InputState.Down(buttonName);
        }

        public static bool GetButtonUp(string buttonName)
        {
            return InputState.Up(buttonName);
        }

        public static float GetAxis(string axisName)
        {
            return InputState.Axis(axisName);
        }

        public static float GetAxisRaw(string axisName)
        {
            // Returns the same value as GetAxis in this stub, unlike Unity, where GetAxis applies
            // the input manager's sensitivity and gravity smoothing and GetAxisRaw does not.
            return InputState.Axis(axisName);
        }

        public static bool GetMouseButton(int button)
        {
            return InputState.Held("Mouse" + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return InputState.Down("Mouse" + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return InputState.Up("Mouse" + button);
        }

        public static string[] GetJoystickNames()
        {
            // Always empty in this stub, as if no joystick were connected.
            return new string[0];
        }
    }

    public sealed class SerializeField : Attribute
    {
    }

    public abstract class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : PropertyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;

        public TooltipAttribute(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
            m_Type2 = requiredComponent3;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }

        public AddComponentMenu(string menuName, int order)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
        public int order { get; set; }
    }

    public sealed class ExecuteInEditMode : Attribute
    {
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
            this.oldName = oldName;
        }

        public string oldName { get; }
    }
}
