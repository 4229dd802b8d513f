// Stand-in for UnityEngine's global graphics settings, draw calls and device info (Unity engine): plain state, nothing is drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class RenderSettings
    {
        public static bool fog;
        public static Color fogColor = Color.gray;
        public static FogMode fogMode = FogMode.ExponentialSquared;
        public static float fogStartDistance = 0f, fogEndDistance = 300f;
        public static AmbientMode ambientMode = AmbientMode.Skybox;
        public static Color ambientSkyColor = Color.gray, ambientEquatorColor = Color.gray, ambientGroundColor = Color.gray;
        public static Material skybox;

        static RenderSettings()
        {
            Reset();
        }

        // A fresh start, and each scene loaded alone: every scene has a skybox, Unity's own default one unless it sets another.
        internal static void Reset()
        {
            skybox = new Material(Shader.Find("Skybox/Procedural")) { name = "Default-Skybox" };
        }
    }

    public static class QualitySettings
    {
        static int _level = 5;
        public static string[] names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static AnisotropicFiltering anisotropicFiltering = AnisotropicFiltering.Enable;
        public static int antiAliasing, masterTextureLimit, vSyncCount = 1, maxQueuedFrames = 2;
        public static int particleRaycastBudget = 4096, shadowCascades = 4;
        public static ShadowQuality shadows = ShadowQuality.All;
        public static ShadowResolution shadowResolution = ShadowResolution.High;
        public static bool softParticles = true;

        public static int GetQualityLevel() { return _level; }
        /// <summary>
        /// Only the level number changes here: the other fields keep their values and
        /// applyExpensiveChanges is ignored, whereas Unity copies the chosen level's settings into
        /// them. Out-of-range indexes are clamped, so 9 selects "Ultra" (5).
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { _level = Mathf.Clamp(index, 0, names.Length - 1); }
    }

    // Nothing is drawn, so drawing calls only take their arguments.
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
        /// <summary>
        /// The callback is never called here, whereas Unity runs the native plugin's callback on
        /// the render thread with eventID.
        /// </summary>
        public static void IssuePluginEvent(IntPtr callback, int eventID) { }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawRay(Ray r) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling = true) { }
        public static void DrawMesh(Mesh mesh, Vector3 position = default(Vector3), Quaternion rotation = default(Quaternion), Vector3 scale = default(Vector3)) { }
    }

    public sealed class LightmapData
    {
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps = new LightmapData[0];
    }

    // This machine's real figures; there is no graphics device.
    public static class SystemInfo
    {
        public static string deviceName { get { return Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string deviceUniqueIdentifier { get { return DeviceId(Environment.MachineName + "/" + Environment.UserName); } }
        public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        /// <summary>
        /// This gives the architecture name, such as "X64", where Unity gives the processor's model
        /// name.
        /// </summary>
        public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }
        public static int processorFrequency
        {
            get
            {
                // Without /proc/cpuinfo this gives 0, where Unity reports a frequency. On Linux
                // the first "cpu MHz : 2899.998" line gives 2899.
                if (!System.IO.File.Exists("/proc/cpuinfo")) return 0;
                foreach (string line in System.IO.File.ReadLines("/proc/cpuinfo"))
                {
                    if (line.StartsWith("cpu MHz")) return (int)double.Parse(line.Split(':')[1], System.Globalization.CultureInfo.InvariantCulture);
                }
                return 0;
            }
        }
        /// <summary>
        /// This is the garbage collector's available memory in megabytes, for example 17179869184
        /// bytes &gt;&gt; 20 = 16384, and that limit can be lower than the physical RAM that Unity
        /// reports.
        /// </summary>
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string graphicsDeviceVendor { get { return "Unity Technologies"; } }
        public static int graphicsDeviceID { get { return 0; } }
        public static int graphicsDeviceVendorID { get { return 0; } }
        public static int graphicsMemorySize { get { return 0; } }
        public static int graphicsShaderLevel { get { return 0; } }
        public static bool supportsComputeShaders { get { return false; } }

        static string DeviceId(string text)
        {
            byte[] hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(text));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }
    }

    public sealed class Display
    {
        public static Display main = new Display();
        public int renderingWidth { get { return Screen.width; } }
        public int renderingHeight { get { return Screen.height; } }
        public RenderBuffer colorBuffer { get { return new RenderBuffer(); } }
    }

    public struct RenderBuffer
    {
        /// <summary>
        /// This is always zero here, whereas Unity returns the native buffer's pointer.
        /// </summary>
        public IntPtr GetNativeRenderBufferPtr() { return IntPtr.Zero; }
    }

    public static class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    public enum CursorLockMode
    {
        None, Locked, Confined
    }

    public enum DeviceType
    {
        Unknown, Handheld, Console, Desktop
    }

    public enum FogMode
    {
        Linear = 1, Exponential, ExponentialSquared
    }

    public enum ShadowQuality
    {
        Disable, HardOnly, All
    }

    public enum ShadowResolution
    {
        Low, Medium, High, VeryHigh
    }

    public enum AnisotropicFiltering
    {
        Disable, Enable, ForceEnable
    }

    public enum PrimitiveType
    {
        Sphere, Capsule, Cylinder, Cube, Plane, Quad
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode
    {
        Skybox = 0, Trilight = 1, Flat = 3, Custom = 4
    }

    public enum BlendMode
    {
        Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha
    }

    public enum CameraEvent
    {
        BeforeDepthTexture, AfterDepthTexture, BeforeDepthNormalsTexture, AfterDepthNormalsTexture, BeforeGBuffer, AfterGBuffer,
        BeforeLighting, AfterLighting, BeforeFinalPass, AfterFinalPass, BeforeForwardOpaque, AfterForwardOpaque,
        BeforeImageEffectsOpaque, AfterImageEffectsOpaque, BeforeSkybox, AfterSkybox, BeforeForwardAlpha, AfterForwardAlpha,
        BeforeImageEffects, AfterImageEffects, AfterEverything
    }

    public enum ShadowCastingMode
    {
        Off, On, TwoSided, ShadowsOnly
    }

    public enum TextureDimension
    {
        Unknown = -1, None = 0, Any = 1, Tex2D = 2, Tex3D = 3, Cube = 4, Tex2DArray = 5, CubeArray = 6
    }

    public struct RenderTargetIdentifier
    {
        public readonly Texture texture;
        public readonly int nameID;

        public RenderTargetIdentifier(Texture tex) { texture = tex; nameID = 0; }
        public RenderTargetIdentifier(int nameID) { texture = null; this.nameID = nameID; }
        public RenderTargetIdentifier(string name) : this(Shader.PropertyToID(name)) { }
        public static implicit operator RenderTargetIdentifier(Texture tex) { return new RenderTargetIdentifier(tex); }
        public static implicit operator RenderTargetIdentifier(int nameID) { return new RenderTargetIdentifier(nameID); }
    }

    // Commands would be drawn by the GPU; nothing is drawn, so recording keeps only the name.
    public sealed class CommandBuffer
    {
        public string name = "";

        public void Clear() { }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
        public void SetRenderTarget(RenderTargetIdentifier rt) { }
        public void SetRenderTarget(RenderTargetIdentifier color, RenderTargetIdentifier depth) { }
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) { }
        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) { }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1) { }
    }
}
