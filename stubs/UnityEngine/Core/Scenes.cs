// Stand-in for Unity's scenes, prefabs and Resources (Unity engine): scene files in JSON, loaded by name or build index.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal Action onActivate;
        bool allowActivation = true;

        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        /// <summary>
        /// The priority is stored, but nothing in this stub reads it. Unity uses it to order
        /// pending asynchronous operations.
        /// </summary>
        public int priority { get; set; }

        public bool allowSceneActivation
        {
            get { return allowActivation; }
            set { allowActivation = value; }
        }

        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            progress = 1f;
            isDone = true;
            if (completed != null)
            {
                completed(this);
            }
        }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            return SceneLoader.ResourceAssets(path, false).FirstOrDefault(systemTypeInstance.IsInstanceOfType);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return SceneLoader.ResourceAssets(path, true).OfType<T>().ToArray();
        }

        public static Object[] LoadAll(string path)
        {
            return SceneLoader.ResourceAssets(path, true).ToArray();
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            return SceneLoader.ResourceAssets(path, true).Where(systemTypeInstance.IsInstanceOfType).ToArray();
        }

        /// <summary>
        /// Unity starts a real unload that runs over later frames. This stub frees nothing and
        /// returns an operation that is already done, with progress at 1 and completed raised
        /// before the method returns.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    internal sealed class SceneData
    {
        internal readonly string name;
        internal readonly string path;
        internal readonly int buildIndex;
        internal bool isLoaded;

        internal SceneData(string name, string path, int buildIndex)
        {
            this.name = name;
            this.path = path;
            this.buildIndex = buildIndex;
        }
    }

    // Reads scene files: objects with components and serialized fields, prefabs, assets and scheduled input.
    internal static class SceneLoader
    {
        internal static string Folder = ".";
        internal static List<string> BuildOrder = new List<string>();
        internal static readonly List<SceneData> Loaded = new List<SceneData>();
        static readonly List<(string path, Object asset)> resources = new List<(string, Object)>();
        static readonly List<(string name, int index, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, int, LoadSceneMode, AsyncOperation)>();

        internal static void Reset()
        {
            Loaded.Clear();
            resources.Clear();
            pending.Clear();
            BuildOrder = new List<string>();
            InputState.Schedule.Clear();
            LayerMask.ResetNames();
            Engine.ActiveSceneData = null;
        }

        internal static IEnumerable<Object> Assets()
        {
            return resources.Select(r => r.asset).Where(a => a != null && !(a is GameObject)).Distinct();
        }

        // Unity also makes assets of classes without a default constructor: uninitialized, with the engine's own base constructed.
        static object NewAsset(Type type)
        {
            const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            if (type.GetConstructor(any, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            object asset = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            Type engineBase = type.BaseType;
            while (engineBase.GetConstructor(any, null, Type.EmptyTypes, null) == null)
            {
                engineBase = engineBase.BaseType;
            }
            engineBase.GetConstructor(any, null, Type.EmptyTypes, null).Invoke(asset, null);
            return asset;
        }

        internal static IEnumerable<Object> ResourceAssets(string path, bool all)
        {
            path = path.Trim('/');
            return resources.Where(r => r.path == path || (all && (path == "" || r.path.StartsWith(path + "/")))).Select(r => r.asset);
        }

        // Loads the first scene of a run: its folder holds the other scenes; its "scenes" array, else name order, is the build order.
        internal static void Start(string file)
        {
            Folder = Path.GetDirectoryName(Path.GetFullPath(file));
            JObject json = JObject.Parse(File.ReadAllText(file));
            string first = Path.GetFileNameWithoutExtension(file);
            if (json["scenes"] is JArray order)
            {
                BuildOrder = order.Select(s => Path.GetFileNameWithoutExtension((string)s)).ToList();
            }
            else
            {
                BuildOrder = Directory.GetFiles(Folder, "*.json").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.Ordinal).ToList();
            }
            string streaming = Path.Combine(Folder, "StreamingAssets");
            if (Directory.Exists(streaming))
            {
                Application.StreamingAssetsFolder = streaming;
            }
            Load(first, LoadSceneMode.Single);
        }

        internal static string NameOf(int buildIndex)
        {
            return buildIndex >= 0 && buildIndex < BuildOrder.Count ? BuildOrder[buildIndex] : null;
        }

        internal static AsyncOperation Request(string name, int index, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            pending.Add((name ?? NameOf(index), index, mode, op));
            return op;
        }

        internal static void ApplyPendingLoads()
        {
            foreach (var p in pending.ToArray())
            {
                if (!p.op.allowSceneActivation)
                {
                    p.op.progress = 0.9f;
                    continue;
                }
                pending.Remove(p);
                if (p.name == null || !File.Exists(Path.Combine(Folder, p.name + ".json")))
                {
                    Debug.LogError("Scene '" + (p.name ?? p.index.ToString()) + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                    continue;
                }
                Load(p.name, p.mode);
                p.op.Complete();
            }
        }

        internal static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in Engine.LiveRoots().Where(g => g.sceneData != Engine.DontDestroyScene).ToArray())
                {
                    Engine.DestroyNow(go);
                }
                foreach (SceneData s in Loaded)
                {
                    s.isLoaded = false;
                }
                Loaded.Clear();
                RenderSettings.Reset();
            }
            var data = new SceneData(name, "Assets/Scenes/" + name + ".unity", BuildOrder.IndexOf(name));
            data.isLoaded = true;
            Loaded.Add(data);
            if (mode == LoadSceneMode.Single || Engine.ActiveSceneData == null)
            {
                Engine.ActiveSceneData = data;
                Time.levelLoadTime = Time.time;
            }
            JObject json = JObject.Parse(File.ReadAllText(Path.Combine(Folder, name + ".json")));
            foreach (JProperty layer in json["layers"] is JObject layers ? layers.Properties() : Enumerable.Empty<JProperty>())
            {
                LayerMask.SetLayerName(int.Parse(layer.Name), (string)layer.Value);
            }
            var roots = new List<GameObject>();
            var builder = new Builder(data);
            foreach (JObject entry in Children(json, "prefabs"))
            {
                GameObject prefab = builder.Create(entry, null, false);
                resources.Add(((string)entry["path"] ?? "", prefab));
                builder.Prefabs[prefab.name] = prefab;
            }
            foreach (JObject entry in Children(json, "assets"))
            {
                Type type = Engine.FindType((string)entry["type"] ?? "ScriptableObject") ?? throw new Exception("Scene " + name + ": unknown type " + entry["type"]);
                var asset = (Object)NewAsset(type);
                Object.InitSerializedDefaults(asset, 0);
                asset.name = (string)entry["name"] ?? "";
                builder.Assets[asset.name] = asset;
                builder.Fields.Add((asset, entry["fields"] as JObject));
                resources.Add(((string)entry["path"] ?? asset.name, asset));
            }
            foreach (JObject entry in Children(json, "objects"))
            {
                roots.Add(builder.Create(entry, null, true));
            }
            foreach (JObject entry in Children(json, "input"))
            {
                var e = new InputState.Entry { Frame = (int?)entry["frame"] ?? 1, Frames = (int?)entry["frames"] ?? 1, Value = (float?)entry["value"] ?? 1f };
                e.Name = (string)entry["press"] ?? (string)entry["key"] ?? (string)entry["axis"];
                if (entry["mouse"] is JArray m)
                {
                    e.Mouse = new Vector3((float)m[0], (float)m[1], 0f);
                    e.Name = e.Name ?? "Mouse0";
                }
                InputState.Schedule.Add(e);
            }
            builder.ApplyFields();
            foreach (var (asset, _) in builder.Fields.Where(f => f.target is ScriptableObject).ToArray())
            {
                Messages.Call(asset, "Awake", null);
                Messages.Call(asset, "OnEnable", null);
            }
            foreach (GameObject root in builder.Placed.Where(go => go.transform.parent == null || go.transform.parent.gameObject.live).ToArray())
            {
                Engine.Register(root);
            }
            foreach (GameObject root in builder.Placed.Where(go => go.transform.parent == null).ToArray())
            {
                root.ActivationChanged();
            }
        }

        static IEnumerable<JObject> Children(JToken json, string key)
        {
            return json[key] is JArray array ? array.OfType<JObject>() : Enumerable.Empty<JObject>();
        }

        internal sealed class Builder
        {
            readonly SceneData scene;
            internal readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
            internal readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();
            internal readonly List<(object target, JObject fields)> Fields = new List<(object, JObject)>();
            internal readonly List<GameObject> Placed = new List<GameObject>();
            readonly HashSet<Component> claimed = new HashSet<Component>();
            readonly List<(GameObject go, string parent)> parents = new List<(GameObject, string)>();

            internal Builder(SceneData scene)
            {
                this.scene = scene;
            }

            internal GameObject Create(JObject entry, Transform parent, bool inScene)
            {
                var components = Children(entry, "components").ToList();
                Type transformType = components.Select(c => Engine.FindType((string)c["type"])).FirstOrDefault(t => t != null && typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
                var go = new GameObject((string)entry["name"] ?? "GameObject", (bool?)entry["active"] ?? true, transformType);
                go.tag = (string)entry["tag"] ?? "Untagged";
                go.layer = (int?)entry["layer"] ?? 0;
                if (inScene)
                {
                    go.sceneData = scene;
                    Placed.Add(go);
                }
                if (parent != null)
                {
                    go.transform.SetParentRaw(parent);
                }
                else if (entry["parent"] != null)
                {
                    parents.Add((go, (string)entry["parent"]));
                }
                go.transform.localPosition = entry["position"] is JArray p ? (Vector3)Convert(p, typeof(Vector3)) : Vector3.zero;
                go.transform.localRotation = entry["rotation"] is JArray r ? (Quaternion)Convert(r, typeof(Quaternion)) : Quaternion.identity;
                go.transform.localScale = entry["scale"] is JArray s ? (Vector3)Convert(s, typeof(Vector3)) : Vector3.one;
                foreach (JObject c in components)
                {
                    Type type = Engine.FindType((string)c["type"]) ?? throw new Exception("Scene " + scene.name + ": unknown component type " + c["type"]);
                    Component component = typeof(Transform).IsAssignableFrom(type) ? go.transform
                        : go.components.FirstOrDefault(x => x.GetType() == type && claimed.Add(x)) ?? go.AddComponent(type);
                    claimed.Add(component);
                    if (component is Behaviour b && c["enabled"] != null)
                    {
                        b.enabledField = (bool)c["enabled"];
                    }
                    Fields.Add((component, c["fields"] as JObject));
                }
                foreach (JObject child in Children(entry, "children"))
                {
                    Create(child, go.transform, inScene);
                }
                return go;
            }

            internal void ApplyFields()
            {
                foreach (var (go, parentName) in parents)
                {
                    GameObject parent = FindObject(parentName);
                    if (parent == null)
                    {
                        throw new Exception("Scene " + scene.name + ": no parent object " + parentName);
                    }
                    go.transform.SetParentRaw(parent.transform);
                }
                foreach (var (target, fields) in Fields)
                {
                    // Unity's serializer never leaves a string field null: an unset one loads as "".
                    foreach (FieldInfo f in Object.SerializedFields(target.GetType()).Where(f => f.FieldType == typeof(string) && f.GetValue(target) == null))
                    {
                        f.SetValue(target, "");
                    }
                    if (fields != null)
                    {
                        foreach (JProperty property in fields.Properties())
                        {
                            SetMember(target, property.Name, property.Value, this);
                        }
                    }
                }
            }

            internal GameObject FindObject(string path)
            {
                GameObject found = Placed.FirstOrDefault(go => go.name == path);
                if (found == null && path.Contains("/"))
                {
                    string[] parts = path.Split(new[] { '/' }, 2);
                    GameObject prefab;
                    GameObject root = Placed.FirstOrDefault(go => go.name == parts[0]) ?? GameObject.Find(parts[0]) ?? (Prefabs.TryGetValue(parts[0], out prefab) ? prefab : null);
                    Transform child = root == null ? null : root.transform.Find(parts[1]);
                    found = child == null ? null : child.gameObject;
                }
                return found ?? Engine.LiveObjects().FirstOrDefault(go => go.name == path);
            }

            internal object Resolve(string reference, Type type)
            {
                Object found = null;
                if (reference.StartsWith("prefab:"))
                {
                    GameObject prefab;
                    Prefabs.TryGetValue(reference.Substring(7), out prefab);
                    found = prefab ?? resources.Select(r => r.asset).OfType<GameObject>().FirstOrDefault(g => g.name == reference.Substring(7));
                }
                else if (reference.StartsWith("asset:"))
                {
                    Object asset;
                    Assets.TryGetValue(reference.Substring(6), out asset);
                    found = asset ?? resources.Select(r => r.asset).FirstOrDefault(a => a != null && a.name == reference.Substring(6));
                }
                else
                {
                    found = FindObject(reference);
                    int slash = reference.LastIndexOf('/');
                    if (found == null && slash > 0)
                    {
                        GameObject prefab;
                        GameObject owner = FindObject(reference.Substring(0, slash)) ?? (Prefabs.TryGetValue(reference.Substring(0, slash), out prefab) ? prefab : null);
                        Type componentType = Engine.FindType(reference.Substring(slash + 1));
                        found = owner == null || componentType == null ? null : owner.GetComponent(componentType);
                    }
                }
                if (found == null)
                {
                    throw new Exception("Scene " + scene.name + ": nothing named @" + reference);
                }
                if (found is GameObject go && type != typeof(GameObject) && !type.IsAssignableFrom(typeof(GameObject)))
                {
                    return go.GetComponent(type);
                }
                if (found is Component c && type == typeof(GameObject))
                {
                    return c.gameObject;
                }
                return found;
            }
        }

        static void SetMember(object target, string name, JToken value, Builder builder)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            string alternate = "m_" + char.ToUpperInvariant(name[0]) + name.Substring(1);
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, flags) ?? t.GetField(alternate, flags);
                if (field != null)
                {
                    field.SetValue(target, Convert(value, field.FieldType, builder));
                    return;
                }
                PropertyInfo property = t.GetProperty(name, flags);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(target, Convert(value, property.PropertyType, builder));
                    return;
                }
            }
            throw new Exception("Scene: " + target.GetType().Name + " has no field " + name);
        }

        internal static object Convert(JToken token, Type type, Builder builder = null)
        {
            if (token.Type == JTokenType.Null)
            {
                return null;
            }
            if (token.Type == JTokenType.String && ((string)token).StartsWith("@") && builder != null)
            {
                return builder.Resolve(((string)token).Substring(1), type);
            }
            if (type == typeof(string))
            {
                return (string)token;
            }
            if (type.IsEnum)
            {
                return token.Type == JTokenType.String ? Enum.Parse(type, (string)token, true) : Enum.ToObject(type, (long)token);
            }
            if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Quaternion) || type == typeof(Color) || type == typeof(Rect))
            {
                float[] v = token.Select(x => (float)x).ToArray();
                float Get(int i, float d) => i < v.Length ? v[i] : d;
                if (type == typeof(Vector2))
                {
                    return new Vector2(Get(0, 0f), Get(1, 0f));
                }
                if (type == typeof(Vector3))
                {
                    return new Vector3(Get(0, 0f), Get(1, 0f), Get(2, 0f));
                }
                if (type == typeof(Vector4))
                {
                    return new Vector4(Get(0, 0f), Get(1, 0f), Get(2, 0f), Get(3, 0f));
                }
                if (type == typeof(Quaternion))
                {
                    return v.Length == 4 ? new Quaternion(v[0], v[1], v[2], v[3]) : Quaternion.Euler(Get(0, 0f), Get(1, 0f), Get(2, 0f));
                }
                if (type == typeof(Rect))
                {
                    return new Rect(Get(0, 0f), Get(1, 0f), Get(2, 0f), Get(3, 0f));
                }
                return new Color(Get(0, 0f), Get(1, 0f), Get(2, 0f), Get(3, 1f));
            }
            if (type == typeof(LayerMask))
            {
                return token.Type == JTokenType.Array ? (LayerMask)LayerMask.GetMask(token.Select(x => (string)x).ToArray()) : (LayerMask)(int)token;
            }
            if (type == typeof(AnimationCurve))
            {
                return new AnimationCurve(token.Select(k => k.Count() >= 4 ? new Keyframe((float)k[0], (float)k[1], (float)k[2], (float)k[3]) : new Keyframe((float)k[0], (float)k[1])).ToArray());
            }
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                JToken[] items = token.Type == JTokenType.Array ? token.ToArray() : new[] { token };
                Array array = Array.CreateInstance(element, items.Length);
                for (int i = 0; i < items.Length; i++)
                {
                    array.SetValue(Convert(items[i], element, builder), i);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JToken item in token)
                {
                    list.Add(Convert(item, type.GetGenericArguments()[0], builder));
                }
                return list;
            }
            if (token is JObject obj && !type.IsPrimitive && !typeof(Object).IsAssignableFrom(type))
            {
                object instance = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type); // Unity builds serialized classes without a default constructor uninitialized
                Object.InitSerializedDefaults(instance, 1);
                foreach (JProperty property in obj.Properties())
                {
                    SetMember(instance, property.Name, property.Value, builder);
                }
                return instance;
            }
            return token.ToObject(type);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal readonly SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public string name
        {
            get { return data == null ? null : data.name; }
        }

        /// <summary>
        /// This stub always builds the path as Assets/Scenes/&lt;name&gt;.unity from the scene
        /// file's name, while Unity reports the scene's real asset path.
        /// </summary>
        public string path
        {
            get { return data == null ? null : data.path; }
        }

        public int buildIndex
        {
            get { return data == null ? -1 : data.buildIndex; }
        }

        public bool isLoaded
        {
            get { return data != null && data.isLoaded; }
        }

        public int handle
        {
            get { return data == null ? 0 : data.GetHashCode(); }
        }

        public bool IsValid()
        {
            return data != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            SceneData d = data;
            return Engine.LiveRoots().Where(go => go.sceneData == d).ToArray();
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.data == b.data;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.data != b.data;
        }

        public override bool Equals(object other)
        {
            return other is Scene s && s.data == data;
        }

        public override int GetHashCode()
        {
            return handle;
        }
    }

    public static class SceneManager
    {
        public static int sceneCount
        {
            get { return SceneLoader.Loaded.Count; }
        }

        public static int sceneCountInBuildSettings
        {
            get { return SceneLoader.BuildOrder.Count; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(Engine.ActiveSceneData);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.isLoaded)
            {
                Engine.ActiveSceneData = scene.data;
            }
            return scene.isLoaded;
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene(SceneLoader.Loaded[index]);
        }

        public static Scene GetSceneByName(string name)
        {
            return new Scene(SceneLoader.Loaded.FirstOrDefault(s => s.name == name || s.path == name));
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            return new Scene(SceneLoader.Loaded.FirstOrDefault(s => s.buildIndex == buildIndex));
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Unity accepts a scene name or a full asset path here. This stub keeps only the file
            // name without its extension, so any path resolves to the same-named JSON file in the
            // scene folder and the request always waits in the pending queue.
            SceneLoader.Request(Path.GetFileNameWithoutExtension(sceneName), -1, mode);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            SceneLoader.Request(null, sceneBuildIndex, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return SceneLoader.Request(Path.GetFileNameWithoutExtension(sceneName), -1, mode);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return SceneLoader.Request(null, sceneBuildIndex, mode);
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex)
        {
            string name = SceneLoader.NameOf(buildIndex);
            return name == null ? "" : "Assets/Scenes/" + name + ".unity";
        }

        /// <summary>
        /// Only the file name without its extension is compared, so any folder or extension
        /// matches. Unity looks up the full scene path in the build settings.
        /// </summary>
        public static int GetBuildIndexByScenePath(string scenePath)
        {
            return SceneLoader.BuildOrder.IndexOf(Path.GetFileNameWithoutExtension(scenePath));
        }
    }
}
