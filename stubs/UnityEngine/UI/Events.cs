// Stand-in for UnityEngine.Events (Unity engine): UnityEvent with persistent calls (set in the scene file) and listeners added at run time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // A call wired in the scene, as Unity's inspector stores it: a target object or component, a method by name, and for a
    // one-parameter method a fixed argument, or none to pass the event's own. A call whose target is destroyed is skipped.
    [Serializable]
    public class PersistentCall
    {
        [SerializeField] Object m_Target;
        [SerializeField] string m_MethodName;
        [SerializeField] object m_Argument;

        internal void Invoke(object[] args)
        {
            if (m_Target == null)
            {
                return;
            }
            args = m_Argument != null ? new[] { m_Argument } : args;
            // Parameters past the arguments take their defaults: the stand-ins write Unity's overloads (SendMessage(string)) as optional parameters.
            MethodInfo method = m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == m_MethodName && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && args.Length <= m.GetParameters().Length);
            if (method == null)
            {
                Debug.LogError(m_Target.GetType().Name + " has no method " + m_MethodName + " taking " + args.Length + " argument(s)");
                return;
            }
            method.Invoke(m_Target, method.GetParameters().Select((p, i) => i >= args.Length ? p.DefaultValue
                : args[i] is IConvertible && !p.ParameterType.IsInstanceOfType(args[i]) ? Convert.ChangeType(args[i], p.ParameterType) : args[i]).ToArray());
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] protected Delegate m_Calls;

        public void RemoveAllListeners()
        {
            m_Calls = null;
        }

        // The persistent calls, in order; the listeners added at run time follow them.
        protected void InvokePersistentCalls(object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
            {
                call.Invoke(args);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            m_Calls = Delegate.Combine(m_Calls, call);
        }

        public void RemoveListener(UnityAction call)
        {
            m_Calls = Delegate.Remove(m_Calls, call);
        }

        public void Invoke()
        {
            InvokePersistentCalls(new object[0]);
            (m_Calls as UnityAction)?.Invoke();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            m_Calls = Delegate.Combine(m_Calls, call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            m_Calls = Delegate.Remove(m_Calls, call);
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistentCalls(new object[] { arg0 });
            (m_Calls as UnityAction<T0>)?.Invoke(arg0);
        }
    }
}
