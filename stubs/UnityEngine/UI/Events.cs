// Stand-in for UnityEngine.Events (Unity engine): UnityEvent with listeners added at run time.
using System;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] protected Delegate m_Calls;

        public void RemoveAllListeners()
        {
            m_Calls = null;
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
            (m_Calls as UnityAction<T0>)?.Invoke(arg0);
        }
    }
}
