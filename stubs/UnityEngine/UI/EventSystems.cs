// Stand-in for UnityEngine.EventSystems (Unity UI): selection with OnSelect/OnDeselect, submit and cancel sent to the handlers; the input module runs each frame.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public interface IEventSystemHandler
    {
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public interface ICancelHandler : IEventSystemHandler
    {
        void OnCancel(BaseEventData eventData);
    }

    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }

    public class BaseEventData
    {
        public readonly EventSystem eventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static readonly EventFunction<ISelectHandler> selectHandler = (h, d) => h.OnSelect(d);
        public static readonly EventFunction<IDeselectHandler> deselectHandler = (h, d) => h.OnDeselect(d);
        public static readonly EventFunction<ICancelHandler> cancelHandler = (h, d) => h.OnCancel(d);
        public static readonly EventFunction<ISubmitHandler> submitHandler = (h, d) => h.OnSubmit(d);

        // Calls the handler on every component of the target that implements it and is active and enabled.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy)
            {
                return false;
            }
            bool handled = false;
            foreach (Component component in target.GetComponents<Component>())
            {
                Behaviour behaviour = component as Behaviour;
                if (component is T handler && (behaviour == null || behaviour.isActiveAndEnabled))
                {
                    // A handler that throws ends the loop here and the exception reaches the
                    // caller, whereas Unity logs it and goes on to the next handler.
                    functor(handler, eventData);
                    handled = true;
                }
            }
            return handled;
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem
        {
            get { return GetComponent<EventSystem>(); }
        }

        public abstract void Process();

        // On becoming the event system's module, selects what is selected or else the first selected object.
        public virtual void ActivateModule()
        {
            GameObject toSelect = eventSystem.currentSelectedGameObject;
            eventSystem.SetSelectedGameObject(toSelect != null ? toSelect : eventSystem.firstSelectedGameObject);
        }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        public GameObject firstSelectedGameObject;
        GameObject m_CurrentSelected;
        BaseInputModule m_CurrentInputModule;
        bool m_SelectionGuard;

        public static EventSystem current
        {
            get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            if (selected == m_CurrentSelected)
            {
                return;
            }
            m_SelectionGuard = true;
            BaseEventData eventData = new BaseEventData(this);
            ExecuteEvents.Execute(m_CurrentSelected, eventData, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, eventData, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        protected virtual void OnEnable()
        {
            s_EventSystems.Add(this);
        }

        protected virtual void OnDisable()
        {
            s_EventSystems.Remove(this);
        }

        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }
            BaseInputModule module = GetComponent<BaseInputModule>();
            if (module != null && !module.isActiveAndEnabled)
            {
                module = null;
            }
            // Switching only activates the new module here. Unity also calls DeactivateModule on
            // the old one, ticks every module and checks IsModuleSupported and
            // ShouldActivateModule before it chooses one.
            if (module != m_CurrentInputModule)
            {
                m_CurrentInputModule = module;
                if (module != null)
                {
                    module.ActivateModule();
                }
            }
            if (module != null)
            {
                module.Process();
            }
        }
    }
}
