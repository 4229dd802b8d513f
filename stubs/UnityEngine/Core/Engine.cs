// Stand-in for the Unity player loop (Unity engine): messages found by name, mouse events, coroutines, Invoke, deferred Destroy and the frame order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal float resumeAt;
        internal int advancedTick;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator root, string methodName)
        {
            this.owner = owner;
            this.root = root;
            this.methodName = methodName;
            if (root == null)
            {
                done = true;
            }
            else
            {
                stack.Push(root);
            }
        }

        internal void Stop()
        {
            done = true;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;

        public WaitForSecondsRealtime(float time)
        {
            until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting
        {
            get { return Time.realtimeSinceStartup < until; }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return predicate(); }
        }
    }

    // Calls methods by name, at any access level, as Unity's messages do.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> cache = new Dictionary<(Type, string), MethodInfo[]>();

        static MethodInfo[] Find(Type type, string name)
        {
            MethodInfo[] found;
            if (!cache.TryGetValue((type, name), out found))
            {
                var list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
                {
                    list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition && !list.Any(o => o.GetBaseDefinition() == m.GetBaseDefinition())));
                }
                found = list.ToArray();
                cache[(type, name)] = found;
            }
            return found;
        }

        internal static bool Has(object target, string name)
        {
            return Find(target.GetType(), name).Length > 0;
        }

        internal static object Call(object target, string name, object arg)
        {
            MethodInfo[] methods = Find(target.GetType(), name);
            if (methods.Length == 0)
            {
                return null;
            }
            MethodInfo method = methods.FirstOrDefault(m => m.GetParameters().Length == (arg == null ? 0 : 1)
                && (arg == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(arg))) ?? methods[0];
            ParameterInfo[] ps = method.GetParameters();
            try
            {
                return method.Invoke(target, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
            catch (ArgumentException) when (arg != null && ps.Length == 1)
            {
                // As Unity does for a message whose argument doesn't fit: an error for this call, and the run goes on.
                Debug.LogError("Failed to call function " + name + " of class " + target.GetType().Name + ": its parameter " + ps[0].ParameterType.Name + " can't take " + arg.GetType().Name);
                return null;
            }
        }

        // The type that a message's receiver takes as its parameter (null for none).
        internal static Type ParameterType(object target, string name)
        {
            MethodInfo method = Find(target.GetType(), name).FirstOrDefault();
            return method == null || method.GetParameters().Length == 0 ? null : method.GetParameters()[0].ParameterType;
        }

        internal static bool Send(GameObject go, string name, object arg, bool includeDisabled, Func<Type, object> argFor = null)
        {
            bool received = false;
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed && (includeDisabled || mb.enabledField) && Has(mb, name))
                {
                    received = true;
                    object result = Call(mb, name, argFor == null ? arg : argFor(ParameterType(mb, name)));
                    if (result is IEnumerator routine && go.activeInHierarchy)
                    {
                        Engine.StartCoroutine(mb, routine, name);
                    }
                }
            }
            return received;
        }
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float at, float repeat)> invokes = new List<(MonoBehaviour, string, float, float)>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<(Object obj, float at)> timedDestroys = new List<(Object, float)>();
        internal static readonly List<string> Log = new List<string>();
        internal static SceneData ActiveSceneData;
        internal static readonly SceneData DontDestroyScene = new SceneData("DontDestroyOnLoad", "", -1);
        internal static bool QuitRequested;
        static int tick;
        static int updatePhaseTick;

        internal static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                DestroyNow(go);
            }
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            timedDestroys.Clear();
            mouseOver = null;
            Log.Clear();
            SceneLoader.Reset();
            Time.Reset();
            QuitRequested = false;
            Screen.Reset();
            RenderSettings.Reset();
        }

        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        internal static Type FindType(string name)
        {
            Type cached;
            if (name == null)
            {
                return null;
            }
            if (!typeCache.TryGetValue(name, out cached) || cached == null)
            {
                cached = typeCache[name] = LookUpType(name);
            }
            return cached;
        }

        static Type LookUpType(string name)
        {
            Type found = null;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = assembly.GetType(name, false);
                if (t != null)
                {
                    return t;
                }
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type t in types)
                {
                    if (t.Name == name && typeof(Object).IsAssignableFrom(t))
                    {
                        return t;
                    }
                    if (t.Name == name && found == null)
                    {
                        found = t;
                    }
                }
            }
            return found;
        }

        internal static void Register(GameObject go)
        {
            if (!go.live)
            {
                go.live = true;
                objects.Add(go);
            }
            foreach (Transform child in go.transform.children)
            {
                if (child.gameObject.sceneData == null)
                {
                    child.gameObject.sceneData = go.sceneData;
                }
                Register(child.gameObject);
            }
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            return objects.Where(go => !go.destroyed).ToArray();
        }

        internal static IEnumerable<GameObject> LiveRoots()
        {
            return LiveObjects().Where(go => go.transform.parent == null);
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            if (type == typeof(GameObject))
            {
                return LiveObjects().Where(go => go.activeInHierarchy).Cast<Object>();
            }
            if (!typeof(Component).IsAssignableFrom(type) && !type.IsInterface)
            {
                return SceneLoader.Assets().Where(type.IsInstanceOfType);
            }
            return LiveObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.LiveComponents(type)).Cast<Object>();
        }

        internal static void Activate(Component c)
        {
            if (c is MonoBehaviour mb && !mb.destroyed)
            {
                if (!mb.awakeCalled)
                {
                    mb.awakeCalled = true;
                    Messages.Call(mb, "Awake", null);
                }
                if (mb.enabledField && !mb.enableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
                {
                    mb.enableCalled = true;
                    Messages.Call(mb, "OnEnable", null);
                }
            }
            else if (!(c is MonoBehaviour) && !c.awakeCalled && (!(c is Behaviour b) || b.enabledField))
            {
                c.awakeCalled = true;
                c.EngineAwake();
            }
        }

        internal static void Deactivate(Component c)
        {
            if (c is MonoBehaviour mb && mb.enableCalled)
            {
                mb.enableCalled = false;
                Messages.Call(mb, "OnDisable", null);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine(owner, routine, methodName);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner == owner && which(c))
                {
                    c.done = true;
                }
            }
        }

        internal static void StopCoroutines(GameObject go)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (ReferenceEquals(c.owner.gameObjectField, go))
                {
                    c.done = true;
                }
            }
        }

        static void Advance(Coroutine c)
        {
            c.advancedTick = tick;
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        c.done = true;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitFor = y;
                if (y is WaitForSeconds w)
                {
                    c.resumeAt = Time.time + w.seconds;
                }
                return;
            }
        }

        static bool Ready(Coroutine c, int phase)
        {
            object y = c.waitFor;
            if (y is WaitForFixedUpdate)
            {
                return phase == 1;
            }
            if (y is WaitForEndOfFrame)
            {
                return phase == 3;
            }
            if (phase != 2 || c.advancedTick >= updatePhaseTick)
            {
                return false;
            }
            if (y is WaitForSeconds)
            {
                return Time.time >= c.resumeAt;
            }
            if (y is CustomYieldInstruction custom)
            {
                return !custom.keepWaiting;
            }
            if (y is Coroutine other)
            {
                return other.done;
            }
            if (y is AsyncOperation op)
            {
                return op.isDone;
            }
            return true;
        }

        static void ResumeCoroutines(int phase)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (!c.done && (c.owner == null || !c.owner.gameObject.activeInHierarchy))
                {
                    c.done = true;
                }
                if (!c.done && Ready(c, phase))
                {
                    Advance(c);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invokes.Add((owner, method, Time.time + time, repeat));
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return invokes.Any(i => i.owner == owner && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (i.owner == null)
                {
                    invokes.Remove(i);
                    continue;
                }
                if (Time.time < i.at || !invokes.Contains(i))
                {
                    continue;
                }
                invokes.Remove(i);
                if (i.repeat >= 0f)
                {
                    invokes.Add((i.owner, i.method, i.at + Mathf.Max(i.repeat, Time.deltaTime), i.repeat));
                }
                // If the owner has no method with this name, the call returns null and nothing is
                // logged, unlike Unity, which logs an error when an Invoke names a method it can't
                // call.
                Messages.Call(i.owner, i.method, null);
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!destroyQueue.Contains(obj))
            {
                destroyQueue.Add(obj);
            }
        }

        internal static void DestroyLater(Object obj, float delay)
        {
            timedDestroys.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component c in go.components.ToArray())
                {
                    DestroyComponent(c);
                }
                go.destroyed = true;
                go.transform.destroyed = true;
                go.transform.SetParentRaw(null);
                objects.Remove(go);
                return;
            }
            // Destroying a Transform in this stub destroys its whole GameObject, unlike Unity,
            // which refuses to destroy a Transform, logs an error telling you to destroy the
            // GameObject instead, and leaves both in place.
            if (obj is Transform t)
            {
                DestroyNow(t.gameObject);
                return;
            }
            if (obj is Component component)
            {
                DestroyComponent(component);
                component.gameObject.components.Remove(component);
                return;
            }
            obj.destroyed = true;
            Messages.Call(obj, "OnDestroy", null);
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed || c is Transform)
            {
                return;
            }
            if (c.gameObject.live && c.gameObject.activeInHierarchy)
            {
                Deactivate(c);
            }
            c.destroyed = true;
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb, x => true);
                CancelInvoke(mb, null);
                if (mb.awakeCalled)
                {
                    // As in Unity, the component still compares as alive while its own OnDestroy runs.
                    mb.destroyed = false;
                    Messages.Call(mb, "OnDestroy", null);
                    mb.destroyed = true;
                }
            }
        }

        static IEnumerable<Component> ActiveComponents()
        {
            return objects.ToArray().Where(go => !go.destroyed && go.activeInHierarchy).SelectMany(go => go.components.ToArray());
        }

        static void CallOnEnabled(string message)
        {
            foreach (Component c in ActiveComponents())
            {
                if (c is MonoBehaviour mb && mb.started && mb.enabledField && !mb.destroyed && mb.gameObject.activeInHierarchy)
                {
                    Messages.Call(mb, message, null);
                }
            }
        }

        static void RunStarts()
        {
            foreach (Component c in ActiveComponents())
            {
                if (c is MonoBehaviour mb && !mb.started && mb.enableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
                {
                    mb.started = true;
                    object result = Messages.Call(mb, "Start", null);
                    if (result is IEnumerator routine && mb.gameObject.activeInHierarchy)
                    {
                        StartCoroutine(mb, routine, "Start");
                    }
                }
            }
        }

        static GameObject mouseOver;

        // Unity's mouse events: the collider under the mouse, seen through the cameras that take events (the deepest
        // camera first), gets OnMouseEnter, then OnMouseOver each frame, and OnMouseExit once the mouse leaves it.
        static void SendMouseEvents()
        {
            // Only 3D colliders are hit here, and only OnMouseEnter, OnMouseOver and OnMouseExit
            // are sent, unlike Unity, which also hits 2D colliders and also sends OnMouseDown,
            // OnMouseDrag, OnMouseUp and OnMouseUpAsButton for the left mouse button.
            GameObject hit = null;
            foreach (Camera camera in Camera.allCameras.OrderByDescending(c => c.depth))
            {
                int mask = camera.eventMask & camera.cullingMask;
                if (mask != 0 && Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out RaycastHit info, camera.farClipPlane, mask))
                {
                    hit = info.collider.gameObject;
                    break;
                }
            }
            if (mouseOver != hit)
            {
                if (mouseOver != null) mouseOver.SendEngineMessage("OnMouseExit", null);
                if (hit != null) hit.SendEngineMessage("OnMouseEnter", null);
                mouseOver = hit;
            }
            if (hit != null) hit.SendEngineMessage("OnMouseOver", null);
        }

        // One frame in Unity's order: scene loads, Start, FixedUpdate and physics, Update, coroutines, LateUpdate, end of frame.
        internal static void Step()
        {
            Time.BeginFrame();
            tick++;
            SceneLoader.ApplyPendingLoads();
            RunStarts();
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.BeginFixedStep();
                CallOnEnabled("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                ResumeCoroutines(1);
                Time.EndFixedStep();
            }
            SendMouseEvents();
            tick++;
            updatePhaseTick = tick;
            RunStarts();
            CallOnEnabled("Update");
            RunInvokes();
            ResumeCoroutines(2);
            foreach (Component c in ActiveComponents())
            {
                if (!c.destroyed && (!(c is Behaviour b) || b.enabledField))
                {
                    c.EngineUpdate();
                }
            }
            RunStarts();
            CallOnEnabled("LateUpdate");
            tick++;
            ResumeCoroutines(3);
            foreach (var timed in timedDestroys.ToArray())
            {
                if (Time.time >= timed.at)
                {
                    timedDestroys.Remove(timed);
                    QueueDestroy(timed.obj);
                }
            }
            // Destroys asked for by an OnDestroy run in the same pass, until none is left.
            while (destroyQueue.Count > 0)
            {
                Object obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        // The player window gains or loses focus (as when the game is sent to the background): OnApplicationFocus to all.
        internal static void Focus(bool focus)
        {
            foreach (GameObject go in LiveObjects())
            {
                Messages.Send(go, "OnApplicationFocus", focus, false);
            }
        }

        internal static void Quit()
        {
            foreach (GameObject go in LiveObjects())
            {
                Messages.Send(go, "OnApplicationQuit", null, true);
            }
            // As Unity does at quit: every object is destroyed (OnDisable, OnDestroy).
            foreach (GameObject go in LiveRoots())
            {
                DestroyNow(go);
            }
            PlayerPrefs.Save();
        }
    }
}
