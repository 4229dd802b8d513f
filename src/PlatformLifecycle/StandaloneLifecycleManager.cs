/*
 * Maps application focus to lifecycle events. The constructor creates a persistent GameObject with
 * a nested FocusBehaviour that forwards OnApplicationFocus to OnFocusedChanged. Losing focus
 * records the UTC time and raises OnSuspend; regaining it raises OnResume with the seconds
 * elapsed. Only real transitions raise events. Because it creates a GameObject, it must be
 * constructed where Unity allows that.
 */
using System;
using UnityEngine;

namespace Melbetix.PlatformLifecycle
{
    public class StandaloneLifecycleManager : ILifecycleManager
    {
        /// <summary>
        /// Empty default handlers let the events be raised without null checks.
        /// </summary>
        public event EventHandler<OnResourceAvailabilityChangedEventArgs> OnResourceAvailabilityChanged = delegate { };
        public event EventHandler<ResumeEventArgs> OnResume = delegate { };
        public event EventHandler OnSuspend = delegate { };



        private FocusBehaviour _focusBehaviourInstance;
        /// <summary>
        /// Starting as focused means an initial focus=true notification raises nothing.
        /// </summary>
        private bool _currentFocusState = true;
        DateTime _timeSuspended = new DateTime();

        public StandaloneLifecycleManager()
        {
            GameObject go = new GameObject("_FocusBehaviour");
            _focusBehaviourInstance = go.AddComponent<FocusBehaviour>();
            _focusBehaviourInstance.SetFocusChangedCallback(OnFocusedChanged);

            // Kept across scene loads so focus tracking never stops.
            GameObject.DontDestroyOnLoad(go);
        }

        public bool InBackground()
        {
            return !_currentFocusState;
        }

        public bool IsSuspended()
        {
            return InBackground();
        }

        void OnFocusedChanged(bool state)
        {
            bool oldState = _currentFocusState;
            _currentFocusState = state;
            if (_currentFocusState)
            {
                if (!(oldState))
                {
                    // If focus was lost 5.5 seconds earlier, SecondsSuspended is 5.5.
                    float durationSuspended = (float)(DateTime.UtcNow - _timeSuspended).TotalSeconds;

                    ResumeEventArgs args = new ResumeEventArgs { SecondsSuspended = durationSuspended };
                    OnResume(this, args);
                }
            }
            else
            {
                if (oldState)
                {
                    _timeSuspended = DateTime.UtcNow;
                    OnSuspend(this, new EventArgs());
                }
            }
        }

        class FocusBehaviour : MonoBehaviour
        {
            public Action<bool> _focusChangedCallback;

            public void SetFocusChangedCallback(Action<bool> callback)
            {
                _focusChangedCallback = callback;
            }

            void OnApplicationFocus(bool focus)
            {
                // The null-conditional drops focus notifications that arrive before a callback is
                // set.
                _focusChangedCallback?.Invoke(focus);
            }
        }
    }
}
