/*
 * Describes an animation action as one activation step plus a set of response steps. Each step is
 * an ActionTrigger that invokes a UnityEvent and can also fire an Animator trigger. Initialize
 * indexes response steps by their ResponseTrigger name, so GetResponse can find the step to run
 * when an animation event arrives. AnimationActionController calls Initialize in its Awake, before
 * any lookup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Melbetix.SuperLucky.Sequences
{
    [System.Serializable]
    public class AnimationAction
    {
        [System.Serializable]
        public class ActionTrigger
        {
            [SerializeField, Tooltip("What animation event we respond to. Not applicable for top-level Actions.")]
            private string _responseTrigger;

            [SerializeField]
            private string _animationTrigger = null;

            [SerializeField]
            private UnityEvent _action;

            [SerializeField]
            private float _waitBefore;

            [SerializeField]
            private float _waitAfter;

            private bool _initialized;
            /// <summary>
            /// Hash of _animationTrigger, computed once by Initialize on the first TryAction.
            /// </summary>
            private int _triggerId;

            public string AnimationTrigger { get { return _animationTrigger; } }

            public string ResponseTrigger { get { return _responseTrigger; } }

            public UnityEvent Action { get { return _action; } }
            /// <summary>
            /// TryAction does not apply WaitBefore or WaitAfter; the controllers read them and do
            /// the waiting.
            /// </summary>
            public float WaitBefore { get { return _waitBefore; } }
            public float WaitAfter { get { return _waitAfter; } }

            void Initialize()
            {
                if (_initialized)
                {
                    return;
                }

                _initialized = true;
                _triggerId = Animator.StringToHash(_animationTrigger);
            }

            /// <summary>
            /// Runs the UnityEvent first, then sets the Animator trigger; a null animator or a zero
            /// hash skips only the trigger.
            /// </summary>
            public void TryAction(Animator animator)
            {
                Initialize();

                if (_action != null)
                {
                    _action.Invoke();
                }

                if (animator != null && _triggerId != 0)
                {
                    animator.SetTrigger(_triggerId);
                }
            }
        }

        [SerializeField]
        private string _id;

        [SerializeField]
        private ActionTrigger _activationAction;

        [SerializeField]
        private ActionTrigger[] _responseActions;

        /// <summary>
        /// Filled only by Initialize; until then GetResponse returns null for every trigger.
        /// </summary>
        private Dictionary<string, ActionTrigger> _responseByTrigger = new Dictionary<string, ActionTrigger>();

        public string ID { get { return _id; } }

        public ActionTrigger ActivationAction { get { return _activationAction; } }

        public int ResponseActionCount { get { return _responseActions.Length; } }

        public ActionTrigger GetResponseAction(int index)
        {
            return _responseActions[index];
        }

        /// <summary>
        /// Returns null when no response step listens to the given name.
        /// </summary>
        public ActionTrigger GetResponse(string trigger)
        {
            ActionTrigger handler;
            _responseByTrigger.TryGetValue(trigger, out handler);
            return handler;
        }

        private bool _initialized;

        public void Initialize()
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;
            for (int i = 0; i < _responseActions.Length; ++i)
            {
                ActionTrigger responseAction = _responseActions[i];
                // Steps without a ResponseTrigger cannot be looked up, so they are left out.
                if (responseAction == null || string.IsNullOrEmpty(responseAction.ResponseTrigger))
                {
                    continue;
                }

                // When two response steps share a ResponseTrigger, the later one in the array
                // replaces the earlier.
                _responseByTrigger[responseAction.ResponseTrigger] = responseAction;
            }
        }
    }
}
