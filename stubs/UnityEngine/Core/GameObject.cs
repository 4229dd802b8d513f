// Stand-in for UnityEngine.GameObject (Unity engine): components, activation, tags and layers, lookups and messages.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeField = true;
        internal bool awoken;
        internal SceneData sceneData;
        Transform transformField;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true, typeof(Transform))
        {
            sceneData = Engine.ActiveSceneData;
            Engine.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool active, Type transformType)
        {
            this.name = name;
            activeField = active;
            transformField = (Transform)AddComponentInternal(transformType);
        }

        public Transform transform
        {
            get { return transformField; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws a
        /// UnityException when the tag is not defined in the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        int _layer;

        // As in Unity, a layer outside 0..31 (NameToLayer of an unknown name) is refused with an error.
        public int layer
        {
            get { return _layer; }
            set
            {
                if (value < 0 || value > 31)
                {
                    Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]");
                    return;
                }
                _layer = value;
            }
        }

        public bool isStatic { get; set; }

        public Scene scene
        {
            get { return new Scene(sceneData); }
            internal set { SetScene(value.data); }
        }

        internal void SetScene(SceneData data)
        {
            sceneData = data;
            foreach (Transform child in transform.children)
            {
                child.gameObject.SetScene(data);
            }
        }

        public bool activeSelf
        {
            get { return activeField; }
        }

        public bool activeInHierarchy
        {
            get { return activeField && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy) && sceneData != null; }
        }

        [Obsolete]
        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        internal bool live;

        public void SetActive(bool value)
        {
            if (activeField == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            activeField = value;
            if (wasActive != activeInHierarchy)
            {
                ActivationChanged();
            }
        }

        internal void ActivationChanged()
        {
            if (!live || destroyed)
            {
                return;
            }
            bool activeNow = activeInHierarchy;
            foreach (Component c in components.ToArray())
            {
                if (activeNow)
                {
                    Engine.Activate(c);
                }
                else
                {
                    Engine.Deactivate(c);
                }
            }
            if (!activeNow)
            {
                Engine.StopCoroutines(this);
            }
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.activeField)
                {
                    child.gameObject.ActivationChanged();
                }
            }
        }

        public bool CompareTag(string tag)
        {
            // A plain string comparison in this stub, so an undefined tag just gives false, unlike
            // Unity, which throws for a tag that is not defined.
            return this.tag == tag;
        }

        internal Component AddComponentInternal(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            InitSerializedDefaults(c, 0);
            c.gameObjectField = this;
            components.Add(c);
            if (c is Transform t && transformField != null)
            {
                Transform previous = transformField;
                t.localPosition = previous.localPosition;
                t.localRotation = previous.localRotation;
                t.localScale = previous.localScale;
                int index = previous.GetSiblingIndex();
                Transform parent = previous.parent;
                previous.SetParentRaw(null);
                t.SetParentRaw(parent);
                t.SetSiblingIndex(index);
                foreach (Transform child in previous.children.ToArray())
                {
                    child.SetParentRaw(t);
                }
                components.Remove(previous);
                components.Remove(c);
                components.Insert(0, c);
                transformField = t;
            }
            return c;
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                {
                    if (required != null && GetComponent(required) == null && !required.IsAbstract)
                    {
                        AddComponent(required);
                    }
                }
            }
            Component c = AddComponentInternal(componentType);
            if (live && activeInHierarchy)
            {
                Engine.Activate(c);
            }
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal IEnumerable<Component> LiveComponents(Type type)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c))
                {
                    yield return c;
                }
            }
        }

        public Component GetComponent(Type type)
        {
            return LiveComponents(type).FirstOrDefault();
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(string type)
        {
            return components.FirstOrDefault(c => !c.destroyed && (c.GetType().Name == type || c.GetType().FullName == type));
        }

        public Component[] GetComponents(Type type)
        {
            return LiveComponents(type).ToArray();
        }

        public T[] GetComponents<T>()
        {
            return LiveComponents(typeof(T)).Cast<T>().ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(LiveComponents(typeof(T)).Cast<T>());
        }

        internal IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            foreach (Component c in LiveComponents(type))
            {
                yield return c;
            }
            foreach (Transform child in transform.children.ToArray())
            {
                foreach (Component c in child.gameObject.InChildren(type, includeInactive))
                {
                    yield return c;
                }
            }
        }

        internal IEnumerable<Component> InParent(Type type, bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in t.gameObject.LiveComponents(type))
                {
                    yield return c;
                }
            }
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            return InChildren(type, includeInactive).FirstOrDefault();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return InChildren(type, includeInactive).ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return InChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(InChildren(typeof(T), includeInactive).Cast<T>());
        }

        public Component GetComponentInParent(Type type)
        {
            return InParent(type, false).FirstOrDefault();
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)GetComponentInParent(typeof(T));
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            return InParent(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!Messages.Send(this, methodName, value, true) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                received |= Messages.Send(t.gameObject, methodName, value, true);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void SendMessageUpwards(string methodName, SendMessageOptions options)
        {
            SendMessageUpwards(methodName, null, options);
        }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (GameObject go in InChildren(typeof(Transform), false).Select(t => t.gameObject).ToArray())
            {
                received |= Messages.Send(go, methodName, parameter, true);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            BroadcastMessage(methodName, null, options);
        }

        internal void SendEngineMessage(string method, object arg)
        {
            if (activeInHierarchy)
            {
                Messages.Send(this, method, arg, true);
            }
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject root in Engine.LiveRoots())
                {
                    if (root.name == parts[0] && root.activeInHierarchy)
                    {
                        Transform found = root.transform.Find(parts[1]);
                        if (found != null && found.gameObject.activeInHierarchy)
                        {
                            return found.gameObject;
                        }
                    }
                }
                return null;
            }
            return Engine.LiveObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.LiveObjects().Where(go => go.tag == tag && go.activeInHierarchy).ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // The MeshFilter gets no mesh and the MeshRenderer no material in this stub, unlike
            // Unity, which assigns the built-in primitive mesh and the default material.
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Sphere)
            {
                go.AddComponent<SphereCollider>();
            }
            else if (type == PrimitiveType.Capsule)
            {
                go.AddComponent<CapsuleCollider>();
            }
            else
            {
                // Cylinder, Plane and Quad all get a BoxCollider in this stub, while Unity gives
                // Cylinder a CapsuleCollider and gives Plane and Quad a MeshCollider.
                go.AddComponent<BoxCollider>();
            }
            return go;
        }
    }
}
