// Stand-in for UnityEngine graphics assets (Unity engine): meshes, materials, shaders and textures as plain data.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        int[] _triangles = new int[0];
        public Bounds bounds;

        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set { _vertices = (Vector3[])value.Clone(); RecalculateBounds(); }
        }

        public Vector3[] normals { get { return (Vector3[])_normals.Clone(); } set { _normals = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])_uv.Clone(); } set { _uv = (Vector2[])value.Clone(); } }
        public int[] triangles { get { return (int[])_triangles.Clone(); } set { _triangles = (int[])value.Clone(); } }

        internal Mesh Copy()
        {
            Mesh copy = (Mesh)MemberwiseClone();
            copy.name = name + " Instance";
            return copy;
        }

        /// <summary>
        /// Ignores topology and submesh: the indices always replace the single triangle list,
        /// whereas Unity keeps one index list per submesh, each with its own topology.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            _triangles = (int[])indices.Clone();
        }

        public void Clear()
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _uv = new Vector2[0];
            _triangles = new int[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            bounds = new Bounds(_vertices.Length > 0 ? _vertices[0] : Vector3.zero, Vector3.zero);
            foreach (Vector3 v in _vertices) bounds.Encapsulate(v);
        }

        // Appends every instance's vertices (moved by its matrix) and triangles into this mesh.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            List<Vector3> points = new List<Vector3>(), normals = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<int> triangles = new List<int>();
            // mergeSubMeshes and each instance's subMeshIndex are ignored, so the result always
            // has one triangle list, as Unity gives only when mergeSubMeshes is true.
            foreach (CombineInstance item in combine)
            {
                if (item.mesh == null) continue;
                Matrix4x4 m = useMatrices ? item.transform : Matrix4x4.identity;
                int offset = points.Count;
                foreach (Vector3 v in item.mesh._vertices) points.Add(m.MultiplyPoint3x4(v));
                foreach (Vector3 n in item.mesh._normals) normals.Add(m.MultiplyVector(n).normalized);
                uv.AddRange(item.mesh._uv);
                foreach (int t in item.mesh._triangles) triangles.Add(t + offset);
            }
            Clear();
            _normals = normals.Count == points.Count ? normals.ToArray() : new Vector3[0];
            _uv = uv.Count == points.Count ? uv.ToArray() : new Vector2[0];
            _triangles = triangles.ToArray();
            vertices = points.ToArray();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public class Material : Object
    {
        struct Property
        {
            public int id;
            public object value;
        }

        // Lists rather than sets or maps, so that Instantiate copies them.
        List<Property> _values = new List<Property>();
        List<string> _keywords = new List<string>();
        public Shader shader;

        Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            _values = new List<Property>(source._values);
            _keywords = new List<string>(source._keywords);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        /// <summary>
        /// True only once a value has been set on this material, whereas Unity answers from the
        /// properties its shader declares.
        /// </summary>
        public bool HasProperty(int nameID) { return _values.FindIndex(p => p.id == nameID) >= 0; }
        public void EnableKeyword(string keyword) { if (!_keywords.Contains(keyword)) _keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { _keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return _keywords.Contains(keyword); }

        public void SetFloat(string name, float value) { Set(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { Set(nameID, value); }
        public void SetInt(string name, int value) { Set(Shader.PropertyToID(name), (float)value); }
        public void SetInt(int nameID, int value) { Set(nameID, (float)value); }
        public void SetColor(string name, Color value) { Set(Shader.PropertyToID(name), (Vector4)value); }
        public void SetColor(int nameID, Color value) { Set(nameID, (Vector4)value); }
        public void SetVector(string name, Vector4 value) { Set(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { Set(nameID, value); }
        public void SetTexture(string name, Texture value) { Set(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { Set(nameID, value); }

        public float GetFloat(string name) { return Get<float>(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return Get<float>(nameID); }
        public Color GetColor(string name) { return Get<Vector4>(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return Get<Vector4>(nameID); }
        public Vector4 GetVector(string name) { return Get<Vector4>(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return Get<Vector4>(nameID); }
        public Texture GetTexture(string name) { return Get<Texture>(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID); }

        // A texture's scale (xy) and offset (zw) are kept under the negated id of its property.
        public void SetTextureOffset(string name, Vector2 value) { SetTextureOffset(Shader.PropertyToID(name), value); }
        public Vector2 GetTextureOffset(string name) { Vector4 st = TextureST(Shader.PropertyToID(name)); return new Vector2(st.z, st.w); }

        public void SetTextureOffset(int nameID, Vector2 value)
        {
            Vector4 st = TextureST(nameID);
            Set(-nameID, new Vector4(st.x, st.y, value.x, value.y));
        }

        Vector4 TextureST(int nameID)
        {
            return HasProperty(-nameID) ? Get<Vector4>(-nameID) : new Vector4(1f, 1f, 0f, 0f);
        }

        void Set(int nameID, object value)
        {
            int i = _values.FindIndex(p => p.id == nameID);
            Property property = new Property { id = nameID, value = value };
            if (i < 0) _values.Add(property);
            else _values[i] = property;
        }

        T Get<T>(int nameID)
        {
            int i = _values.FindIndex(p => p.id == nameID);
            return i >= 0 && _values[i].value is T ? (T)_values[i].value : default(T);
        }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> _values = new Dictionary<int, object>();

        public void SetFloat(string name, float value) { _values[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { _values[nameID] = value; }
        public void SetColor(string name, Color value) { _values[Shader.PropertyToID(name)] = value; }
        public void SetColor(int nameID, Color value) { _values[nameID] = value; }
        public void SetVector(string name, Vector4 value) { _values[Shader.PropertyToID(name)] = value; }
        public void SetVector(int nameID, Vector4 value) { _values[nameID] = value; }
        public float GetFloat(int nameID) { object v; return _values.TryGetValue(nameID, out v) && v is float ? (float)v : 0f; }
        public Color GetColor(int nameID) { object v; return _values.TryGetValue(nameID, out v) && v is Color ? (Color)v : default(Color); }
        public Vector4 GetVector(int nameID) { object v; return _values.TryGetValue(nameID, out v) && v is Vector4 ? (Vector4)v : default(Vector4); }

        internal MaterialPropertyBlock Copy()
        {
            MaterialPropertyBlock copy = new MaterialPropertyBlock();
            copy.CopyFrom(this);
            return copy;
        }

        internal void CopyFrom(MaterialPropertyBlock source)
        {
            _values.Clear();
            if (source != null) foreach (KeyValuePair<int, object> pair in source._values) _values[pair.Key] = pair.Value;
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<int, object> Globals = new Dictionary<int, object>();
        static readonly HashSet<string> Keywords = new HashSet<string>();

        // Any name gives the one shader of that name, since no shader is ever missing here.
        public static Shader Find(string name)
        {
            Shader shader;
            if (!Shaders.TryGetValue(name, out shader)) Shaders[name] = shader = new Shader { name = name };
            return shader;
        }

        /// <summary>
        /// Hands out 1, 2, 3 and so on in order of first request, unlike Unity's ids. Material
        /// relies on them being positive, because it keeps texture scale and offset under the
        /// negated id.
        /// </summary>
        public static int PropertyToID(string name)
        {
            int id;
            if (!Ids.TryGetValue(name, out id)) Ids[name] = id = Ids.Count + 1;
            return id;
        }

        public static void EnableKeyword(string keyword) { Keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { Keywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return Keywords.Contains(keyword); }

        public static void SetGlobalFloat(string name, float value) { Globals[PropertyToID(name)] = value; }
        public static void SetGlobalFloat(int nameID, float value) { Globals[nameID] = value; }
        public static void SetGlobalInt(string name, int value) { Globals[PropertyToID(name)] = (float)value; }
        public static void SetGlobalInt(int nameID, int value) { Globals[nameID] = (float)value; }
        public static void SetGlobalColor(string name, Color value) { Globals[PropertyToID(name)] = value; }
        public static void SetGlobalColor(int nameID, Color value) { Globals[nameID] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { Globals[PropertyToID(name)] = value; }
        public static void SetGlobalVector(int nameID, Vector4 value) { Globals[nameID] = value; }
        public static void SetGlobalTexture(string name, Texture value) { Globals[PropertyToID(name)] = value; }
        public static void SetGlobalTexture(int nameID, Texture value) { Globals[nameID] = value; }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { Globals[PropertyToID(name)] = value; }
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) { Globals[nameID] = value; }
        public static void SetGlobalFloatArray(string name, float[] values) { Globals[PropertyToID(name)] = values.Clone(); }
        public static void SetGlobalFloatArray(string name, List<float> values) { Globals[PropertyToID(name)] = values.ToArray(); }
        public static void SetGlobalVectorArray(string name, Vector4[] values) { Globals[PropertyToID(name)] = values.Clone(); }
        public static void SetGlobalVectorArray(string name, List<Vector4> values) { Globals[PropertyToID(name)] = values.ToArray(); }

        public static float GetGlobalFloat(string name) { return GetGlobal<float>(name); }
        public static Color GetGlobalColor(string name) { return GetGlobal<Color>(name); }
        public static Vector4 GetGlobalVector(string name) { return GetGlobal<Vector4>(name); }
        public static Texture GetGlobalTexture(string name) { return GetGlobal<Texture>(name); }
        public static Vector4[] GetGlobalVectorArray(string name) { return GetGlobal<Vector4[]>(name); }

        static T GetGlobal<T>(string name)
        {
            object v;
            return Globals.TryGetValue(PropertyToID(name), out v) && v is T ? (T)v : default(T);
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
        public int anisoLevel = 1;
        public TextureDimension dimension = TextureDimension.Tex2D;

        /// <summary>
        /// Always zero in this stub, whereas Unity returns the texture's native graphics pointer.
        /// </summary>
        public IntPtr GetNativeTexturePtr() { return IntPtr.Zero; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] _pixels;
        public TextureFormat format = TextureFormat.RGBA32;

        Texture2D()
        {
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// mipChain and linear are ignored, so no mip levels or linear color space are recorded as
        /// Unity would record them.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear = false)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        Color[] pixels { get { return _pixels ?? (_pixels = new Color[width * height]); } }
        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        /// <summary>
        /// Clamps coordinates whatever the wrapMode, whereas Unity repeats them for a Repeat
        /// texture.
        /// </summary>
        public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
        /// <summary>
        /// Does nothing here, whereas Unity uploads the pixels to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        // Nothing is ever drawn, so the screen or render texture read here holds black.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            for (int y = 0; y < (int)source.height && destY + y < height; y++)
                for (int x = 0; x < (int)source.width && destX + x < width; x++)
                    SetPixel(destX + x, destY + y, Color.black);
        }

        // A real 8-bit RGBA PNG of the pixels.
        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                for (int y = height - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < width; x++)
                    {
                        Color32 c = GetPixel(x, y);
                        z.Write(new[] { c.r, c.g, c.b, c.a }, 0, 4);
                    }
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            BigEndian(header, 0, (uint)width);
            BigEndian(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 6;
            PngChunk(png, "IHDR", header);
            PngChunk(png, "IDAT", raw.ToArray());
            PngChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BigEndian(byte[] buffer, int at, uint value)
        {
            for (int i = 0; i < 4; i++) buffer[at + i] = (byte)(value >> (24 - 8 * i));
        }

        static void PngChunk(Stream png, string type, byte[] data)
        {
            byte[] head = new byte[8];
            BigEndian(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            uint crc = 0xffffffff;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= i < 8 ? head[i] : data[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xedb88320 & (uint)-(int)(crc & 1));
            }
            byte[] tail = new byte[4];
            BigEndian(tail, 0, ~crc);
            png.Write(head, 0, 8);
            png.Write(data, 0, data.Length);
            png.Write(tail, 0, 4);
        }
    }

    public sealed class Texture3D : Texture
    {
        Color[] _pixels = new Color[0];
        public int depth;

        Texture3D()
        {
        }

        public Texture3D(int width, int height, int depth, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            dimension = TextureDimension.Tex3D;
        }

        public void SetPixels(Color[] colors) { _pixels = (Color[])colors.Clone(); }
        public Color[] GetPixels() { return (Color[])_pixels.Clone(); }
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public sealed class RenderTexture : Texture
    {
        bool _created;
        public int depth;
        public RenderTextureFormat format;
        public int antiAliasing = 1;
        public bool autoGenerateMips = true, useMipMap, enableRandomWrite;
        public int volumeDepth = 1;
        public static RenderTexture active;

        RenderTexture()
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        /// <summary>
        /// Only sets a flag, whereas Unity allocates the texture on the GPU.
        /// </summary>
        public bool Create() { return _created = true; }
        public bool IsCreated() { return _created; }
        public void Release() { _created = false; }
        public IntPtr GetNativeDepthBufferPtr() { return IntPtr.Zero; }

        /// <summary>
        /// Makes and creates a new texture on each call, whereas Unity reuses released temporaries
        /// from a pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
        {
            RenderTexture texture = new RenderTexture(width, height, depthBuffer, format, readWrite);
            texture.Create();
            return texture;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            temp.Release();
        }
    }

    public sealed class Sprite : Object
    {
    }

    public sealed class ComputeShader : Object
    {
        readonly List<string> _kernels = new List<string>();
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public int FindKernel(string name)
        {
            if (!_kernels.Contains(name)) _kernels.Add(name);
            return _kernels.IndexOf(name);
        }

        public void SetInt(string name, int value) { _values[name] = value; }
        public void SetVector(string name, Vector4 value) { _values[name] = value; }
        /// <summary>
        /// kernelIndex is ignored, and textures share one map with the other values, whereas Unity
        /// binds a texture to the given kernel only.
        /// </summary>
        public void SetTexture(int kernelIndex, string name, Texture texture) { _values[name] = texture; }

        // No GPU here: a dispatch computes nothing.
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
        }
    }

    public enum MeshTopology
    {
        Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5
    }

    public enum FilterMode
    {
        Point, Bilinear, Trilinear
    }

    public enum TextureWrapMode
    {
        Repeat, Clamp, Mirror, MirrorOnce
    }

    public enum TextureFormat
    {
        Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGB2101010 = 8, RFloat = 14
    }

    public enum RenderTextureReadWrite
    {
        Default, Linear, sRGB
    }
}
