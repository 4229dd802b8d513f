// Stand-in for UnityEngine.Animator and its state types (Unity engine): parameters, layers, and states from the scene file that switch on Play or transitions and run their StateMachineBehaviours.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
        {
        }
    }

    public struct AnimatorStateInfo
    {
        internal string name, fullPath, tag;

        public float length { get; internal set; }
        public float normalizedTime { get; internal set; }
        public bool loop { get; internal set; }

        public int shortNameHash
        {
            get { return name == null ? 0 : Animator.StringToHash(name); }
        }

        public int fullPathHash
        {
            get { return fullPath == null ? 0 : Animator.StringToHash(fullPath); }
        }

        public bool IsName(string name)
        {
            return name == this.name || name == fullPath;
        }

        public bool IsTag(string tag)
        {
            return tag == (this.tag ?? "");
        }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public class Animator : Behaviour
    {
        // A state of the scene file: `behaviours` are StateMachineBehaviour type names (or names of scene assets to copy).
        [Serializable]
        public class State
        {
            public string name = "";
            public float length = 1f;
            public string tag;
            public int layer;
            public bool loop;
            public List<string> behaviours = new List<string>();
            public List<Transition> transitions = new List<Transition>();
            public List<ClipEvent> events = new List<ClipEvent>();
            [NonSerialized] internal List<StateMachineBehaviour> instances;
            [NonSerialized] internal AnimationClip clip;
        }

        // An animation event of the state's clip: `function` is sent to the animator's object when the state's time passes `time`,
        // with the parameter that its function's parameter type takes, as Unity's AnimationEvent does.
        [Serializable]
        public class ClipEvent
        {
            public float time;
            public string function;
            public string stringParameter;
            public float floatParameter;
            public int intParameter;
            public Object objectReferenceParameter;

            internal object Parameter(Type type)
            {
                if (type == typeof(float))
                {
                    return floatParameter;
                }
                if (type == typeof(int))
                {
                    return intParameter;
                }
                if (type != null && typeof(Object).IsAssignableFrom(type))
                {
                    return objectReferenceParameter;
                }
                return string.IsNullOrEmpty(stringParameter) ? null : stringParameter;
            }
        }

        // Goes to state `to` when the trigger or bool `when` is set (`!Name`: when it is not), or, with no `when`, when the state has played through.
        [Serializable]
        public class Transition
        {
            public string when;
            public string to;
        }

        class Layer
        {
            internal State current, pending;
            internal float time, pendingTime, weight = 1f;
        }

        public List<State> states = new List<State>();
        public List<string> layers = new List<string> { "Base Layer" };
        public float speed = 1f;
        /// <summary>
        /// This stub never reads the controller: states, layers and transitions come from the lists
        /// above, where Unity builds them from the assigned controller.
        /// </summary>
        public RuntimeAnimatorController runtimeAnimatorController;
        readonly Dictionary<int, float> parameters = new Dictionary<int, float>();
        readonly HashSet<int> triggers = new HashSet<int>();
        Layer[] layerStates;

        // Unity hashes names with CRC-32.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
                }
            }
            return (int)~crc;
        }

        public Vector3 deltaPosition
        {
            // This is always zero because the stub moves no root, where Unity gives the root
            // motion of the last evaluated frame.
            get { return Vector3.zero; }
        }

        public Quaternion rootRotation
        {
            get { return transform.rotation; }
        }

        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => parameters.TryGetValue(id, out float v) ? v : 0f;
        public bool GetBool(string name) => GetFloat(name) != 0f;
        public bool GetBool(int id) => GetFloat(id) != 0f;
        public int GetInteger(string name) => (int)GetFloat(name);
        public int GetInteger(int id) => (int)GetFloat(id);
        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        /// <summary>
        /// Any name is accepted and creates the parameter. Floats, ints, bools and triggers share
        /// this one store, so SetBool("x", true) then GetFloat("x") gives 1. Unity keeps the
        /// controller's typed parameters and warns about names the controller does not define.
        /// </summary>
        public void SetFloat(int id, float value) => parameters[id] = value;
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(StringToHash(name), value, dampTime, deltaTime);
        public void SetFloat(int id, float value, float dampTime, float deltaTime) => SetFloat(id, Mathf.Lerp(GetFloat(id), value, dampTime > 0f ? deltaTime / dampTime : 1f));
        public void SetBool(string name, bool value) => SetFloat(name, value ? 1f : 0f);
        public void SetBool(int id, bool value) => SetFloat(id, value ? 1f : 0f);
        public void SetInteger(string name, int value) => SetFloat(name, value);
        public void SetInteger(int id, int value) => SetFloat(id, value);
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => SetFloat(id, 0f);

        public void SetTrigger(int id)
        {
            triggers.Add(id);
            SetFloat(id, 1f);
        }

        public int GetLayerIndex(string layerName)
        {
            return layers.IndexOf(layerName);
        }

        public float GetLayerWeight(int layerIndex)
        {
            return L(layerIndex).weight;
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            // The weight is stored and returned but changes nothing in this stub, which poses no
            // bones.
            L(layerIndex).weight = weight;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Go(s => s.name == stateName || Path(s) == stateName, layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Go(s => StringToHash(s.name) == stateNameHash || StringToHash(Path(s)) == stateNameHash, layer, normalizedTime);
        }

        public void ForceStateNormalizedTime(float normalizedTime)
        {
            Layer l = L(0);
            l.time = normalizedTime * (l.current ?? Entry(0))?.length ?? 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Layer l = L(layerIndex);
            return Info(l.current ?? Entry(Mathf.Max(layerIndex, 0)), l.time);
        }

        // States switch at once (there is no blending), so there is never a next state.
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo();
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            Layer l = L(layerIndex);
            State s = l.current ?? Entry(Mathf.Max(layerIndex, 0));
            if (s == null)
            {
                return new AnimatorClipInfo[0];
            }
            // One made-up clip per state, named and timed like the state, stands in for its
            // motion, always at weight 1. Unity returns the state's real clips with their blend
            // weights.
            s.clip = s.clip ?? new AnimationClip { name = s.name, length = s.length };
            return new[] { new AnimatorClipInfo { clip = s.clip, weight = 1f } };
        }

        // Each frame: pending Play calls take effect, time advances, transitions fire, behaviours get OnStateUpdate.
        internal override void EngineUpdate()
        {
            for (int i = 0; i < layers.Count; i++)
            {
                Layer l = L(i);
                if (l.current == null && l.pending == null)
                {
                    // With no Play call, the first listed state of the layer takes the place of
                    // Unity's default state for that layer.
                    l.pending = Entry(i);
                }
                if (l.pending != null)
                {
                    Switch(i, l.pending, l.pendingTime);
                    continue;
                }
                if (l.current == null)
                {
                    continue;
                }
                float before = l.time;
                l.time += Time.deltaTime * speed;
                SendEvents(l.current, before, l.time);
                foreach (Transition t in l.current.transitions)
                {
                    bool unset = t.when != null && t.when.StartsWith("!");
                    int id = StringToHash(unset ? t.when.Substring(1) : t.when);
                    if (string.IsNullOrEmpty(t.when) ? l.time >= l.current.length : (GetFloat(id) != 0f) != unset)
                    {
                        if (triggers.Contains(id))
                        {
                            ResetTrigger(id);
                        }
                        Switch(i, states.FirstOrDefault(s => s.name == t.to), 0f);
                        break;
                    }
                }
                foreach (StateMachineBehaviour b in Behaviours(l.current))
                {
                    b.OnStateUpdate(this, Info(l.current, l.time), i);
                }
            }
        }

        // Events whose time falls in [from, to), every loop of a looping state.
        void SendEvents(State s, float from, float to)
        {
            foreach (ClipEvent e in s.events)
            {
                float length = s.length > 0f ? s.length : 1f;
                bool passed = s.loop ? Mathf.Floor((to - e.time) / length) > Mathf.Floor((from - e.time) / length) : from <= e.time && e.time < to;
                if (passed)
                {
                    Messages.Send(gameObject, e.function, null, true, e.Parameter);
                }
            }
        }

        void Switch(int layer, State to, float time)
        {
            Layer l = L(layer);
            l.pending = null;
            if (to == null)
            {
                return;
            }
            if (l.current != null)
            {
                foreach (StateMachineBehaviour b in Behaviours(l.current))
                {
                    b.OnStateExit(this, Info(l.current, l.time), layer);
                }
            }
            l.current = to;
            l.time = time;
            foreach (StateMachineBehaviour b in Behaviours(to))
            {
                b.OnStateEnter(this, Info(to, time), layer);
            }
        }

        void Go(Func<State, bool> match, int layer, float normalizedTime)
        {
            State s = states.FirstOrDefault(x => (layer < 0 || x.layer == layer) && match(x));
            Layer l = s == null ? null : L(s.layer);
            if (l != null && (s != l.current || !float.IsNegativeInfinity(normalizedTime)))
            {
                l.pending = s;
                l.pendingTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * s.length;
            }
        }

        Layer L(int index)
        {
            if (layerStates == null || layerStates.Length < layers.Count)
            {
                layerStates = Enumerable.Range(0, layers.Count).Select(i => layerStates != null && i < layerStates.Length ? layerStates[i] : new Layer()).ToArray();
            }
            // An index out of range gives the nearest layer here (-1 gives layer 0), where Unity
            // reports an invalid layer index.
            return layerStates[Mathf.Clamp(index, 0, layerStates.Length - 1)];
        }

        State Entry(int layer)
        {
            return states.FirstOrDefault(s => s.layer == layer);
        }

        string Path(State s)
        {
            return (s.layer < layers.Count ? layers[s.layer] : "") + "." + s.name;
        }

        AnimatorStateInfo Info(State s, float time)
        {
            return s == null ? new AnimatorStateInfo() : new AnimatorStateInfo
            {
                name = s.name, fullPath = Path(s), tag = s.tag, length = s.length, loop = s.loop,
                normalizedTime = s.length > 0f ? time / s.length : 1f
            };
        }

        List<StateMachineBehaviour> Behaviours(State s)
        {
            if (s.instances == null)
            {
                s.instances = new List<StateMachineBehaviour>();
                foreach (string name in s.behaviours)
                {
                    StateMachineBehaviour asset = FindObjectsOfType<StateMachineBehaviour>().FirstOrDefault(a => a.name == name);
                    s.instances.Add(asset != null ? Instantiate(asset) : (StateMachineBehaviour)ScriptableObject.CreateInstance(
                        Engine.FindType(name) ?? throw new ArgumentException("Animator " + this.name + ": no StateMachineBehaviour " + name)));
                }
            }
            return s.instances;
        }
    }
}
