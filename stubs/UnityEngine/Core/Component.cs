// Stand-in for UnityEngine.Component, Behaviour, MonoBehaviour, ScriptableObject and TextAsset (Unity engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectField;
        internal bool awakeCalled;

        public GameObject gameObject
        {
            get { return gameObjectField; }
        }

        public Transform transform
        {
            get { return gameObjectField.transform; }
        }

        public override string name
        {
            get { return gameObjectField.name; }
            set { gameObjectField.name = value; }
        }

        public string tag
        {
            get { return gameObjectField.tag; }
            set { gameObjectField.tag = value; }
        }

        public bool CompareTag(string tag)
        {
            // A tag that is not defined simply compares false here, where Unity reports that the
            // tag is not defined.
            return gameObjectField.tag == tag;
        }

        // Called once a frame after the Update messages for engine components that do work of their own.
        internal virtual void EngineUpdate()
        {
        }

        // Called once, when an engine component first becomes active and enabled (where Unity would start playOnAwake work).
        internal virtual void EngineAwake()
        {
        }

        public Component GetComponent(Type type)
        {
            return gameObjectField.GetComponent(type);
        }

        public T GetComponent<T>()
        {
            return gameObjectField.GetComponent<T>();
        }

        public Component GetComponent(string type)
        {
            return gameObjectField.GetComponent(type);
        }

        public Component[] GetComponents(Type type)
        {
            return gameObjectField.GetComponents(type);
        }

        public T[] GetComponents<T>()
        {
            return gameObjectField.GetComponents<T>();
        }

        public void GetComponents<T>(List<T> results)
        {
            gameObjectField.GetComponents(results);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            return gameObjectField.GetComponentInChildren(type, includeInactive);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObjectField.GetComponentInChildren<T>(includeInactive);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return gameObjectField.GetComponentsInChildren(type, includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObjectField.GetComponentsInChildren<T>(includeInactive);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            gameObjectField.GetComponentsInChildren(includeInactive, results);
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            gameObjectField.GetComponentsInChildren(false, results);
        }

        public Component GetComponentInParent(Type type)
        {
            return gameObjectField.GetComponentInParent(type);
        }

        public T GetComponentInParent<T>()
        {
            return gameObjectField.GetComponentInParent<T>();
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            return gameObjectField.GetComponentsInParent<T>(includeInactive);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            gameObjectField.SendMessage(methodName, value, options);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            gameObjectField.SendMessage(methodName, null, options);
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            gameObjectField.SendMessageUpwards(methodName, value, options);
        }

        public void SendMessageUpwards(string methodName, SendMessageOptions options)
        {
            gameObjectField.SendMessageUpwards(methodName, null, options);
        }

        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            gameObjectField.BroadcastMessage(methodName, parameter, options);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            gameObjectField.BroadcastMessage(methodName, null, options);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        internal bool enableCalled;
        internal bool started;

        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value)
                {
                    return;
                }
                enabledField = value;
                if (gameObjectField != null && gameObjectField.live && gameObjectField.activeInHierarchy)
                {
                    if (value)
                    {
                        Engine.Activate(this);
                    }
                    else
                    {
                        Engine.Deactivate(this);
                    }
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledField && gameObjectField != null && gameObjectField.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout { get; set; } = true;

        public static void print(object message)
        {
            Debug.Log(message);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!gameObjectField.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return new Coroutine(this, null, null);
            }
            return Engine.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            object result = Messages.Call(this, methodName, value);
            var routine = result as IEnumerator;
            return routine == null ? null : Engine.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.Stop();
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Engine.StopCoroutines(this, c => c.root == routine);
        }

        public void StopCoroutine(string methodName)
        {
            Engine.StopCoroutines(this, c => c.methodName == methodName);
        }

        public void StopAllCoroutines()
        {
            Engine.StopCoroutines(this, c => true);
        }

        public void Invoke(string methodName, float time)
        {
            Engine.AddInvoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.AddInvoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            Engine.CancelInvoke(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            Engine.CancelInvoke(this, methodName);
        }

        public bool IsInvoking()
        {
            return Engine.IsInvoking(this, null);
        }

        public bool IsInvoking(string methodName)
        {
            return Engine.IsInvoking(this, methodName);
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            InitSerializedDefaults(so, 0);
            Messages.Call(so, "Awake", null);
            Messages.Call(so, "OnEnable", null);
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(string className)
        {
            return CreateInstance(Engine.FindType(className));
        }
    }

    public class TextAsset : Object
    {
        [SerializeField]
        string m_Text = "";

        public TextAsset()
        {
        }

        public TextAsset(string text)
        {
            m_Text = text;
        }

        public string text
        {
            get { return m_Text; }
        }

        public byte[] bytes
        {
            // These bytes come from UTF-8 encoding the text, so binary content is not kept, where
            // Unity gives the raw bytes of the imported file.
            get { return System.Text.Encoding.UTF8.GetBytes(m_Text); }
        }

        public override string ToString()
        {
            return m_Text;
        }
    }
}
