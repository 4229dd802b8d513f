/*
 * Runs AnimationAction steps on an Animator by action ID and dispatches incoming trigger names to
 * matching response steps. Awake builds lookups by ID and by trigger name. Start subscribes to
 * shared clockwork trigger events on the component's own event node and on the global node, and
 * each event's name goes through RespondTo. DoAction or DoActionImmediate makes an action the
 * active one and runs its activation step. RespondTo then runs both a standalone step from
 * _triggers and the active action's response for that name, each after its WaitBefore delay.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Melbetix.Unity.Events;

namespace Melbetix.SuperLucky.Sequences
{
    public class AnimationActionController : Element
    {
        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private AnimationAction[] _actions;

        /// <summary>
        /// Standalone steps that answer a trigger name whatever action is active.
        /// </summary>
        [SerializeField]
        private AnimationAction.ActionTrigger[] _triggers;

        /// <summary>
        /// Set by DoAction and DoActionImmediate and not cleared in this class, so an action keeps
        /// receiving responses until another replaces it.
        /// </summary>
        private AnimationAction _activeAction;

        Dictionary<string, AnimationAction> _actionsById = new Dictionary<string, AnimationAction>();
        Dictionary<string, AnimationAction.ActionTrigger> _triggersByTrigger = new Dictionary<string, AnimationAction.ActionTrigger>();

        public int ActionCount { get { return _actions.Length; } }

        void OnSharedClockworkTrigger(SharedClockworkTriggerEvent e)
        {
            RespondTo(e.SharedName);
        }

        public AnimationAction GetActionAt(int index)
        {
            return _actions[index];
        }

        public AnimationAction GetAction(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            AnimationAction action;
            _actionsById.TryGetValue(id, out action);
            return action;
        }

        /// <summary>
        /// Only WaitBefore is honored here; WaitAfter on a response is not waited for.
        /// </summary>
        System.Collections.IEnumerator DoResponse(AnimationAction.ActionTrigger response)
        {
            if (response.WaitBefore > 0)
            {
                yield return new WaitForSeconds(response.WaitBefore);
            }

            response.TryAction(_animator);
        }

        public void RespondTo(string trigger)
        {
            if (string.IsNullOrEmpty(trigger))
            {
                return;
            }

            AnimationAction.ActionTrigger handler;
            _triggersByTrigger.TryGetValue(trigger, out handler);

            if (handler != null)
            {
                // Starting a coroutine per match lets a standalone step and the active action's
                // response for the same name both run, each on its own delay.
                StartCoroutine(DoResponse(handler));
            }

            if (_activeAction == null)
            {
                return;
            }

            AnimationAction.ActionTrigger response = _activeAction.GetResponse(trigger);
            if (response == null)
            {
                return;
            }
            StartCoroutine(DoResponse(response));
        }

        /// <summary>
        /// Runs the activation step at once, ignoring its WaitBefore; the sequence controller calls
        /// this after doing its own waiting.
        /// </summary>
        public void DoActionImmediate(string id)
        {
            AnimationAction action = GetAction(id);
            if (action == null)
            {
                return;
            }

            _activeAction = action;
            _activeAction.ActivationAction.TryAction(_animator);
        }
        System.Collections.IEnumerator DoActionRoutine(AnimationAction.ActionTrigger action)
        {
            if (action.WaitBefore > 0)
            {
                yield return new WaitForSeconds(action.WaitBefore);
            }

            action.TryAction(_animator);
        }
        

        /// <summary>
        /// Works like DoActionImmediate, but the activation step waits its WaitBefore first; the
        /// action becomes active before that delay ends.
        /// </summary>
        public void DoAction(string id)
        {
            AnimationAction action = GetAction(id);
            if (action == null)
            {
                return;
            }

            _activeAction = action;
            StartCoroutine(DoActionRoutine(action.ActivationAction));
        }

        void Reset()
        {
            _animator = GetComponent<Animator>();
        }

        void Awake()
        {
            // Actions with no ID are skipped and cannot be found by GetAction; a duplicate ID
            // keeps the later action.
            for (int i = 0; i < _actions.Length; ++i)
            {
                AnimationAction action = _actions[i];
                if (action == null || string.IsNullOrEmpty(action.ID))
                {
                    continue;
                }

                action.Initialize();
                _actionsById[action.ID] = action;
            }

            for (int i = 0; i < _triggers.Length; ++i)
            {
                AnimationAction.ActionTrigger trigger = _triggers[i];
                if (trigger == null || string.IsNullOrEmpty(trigger.ResponseTrigger))
                {
                    continue;
                }

                _triggersByTrigger[trigger.ResponseTrigger] = trigger;
            }
        }

        // Use this for initialization
        void Start()
        {
            Events.RegisterEventHandler<SharedClockworkTriggerEvent>(OnSharedClockworkTrigger);
            GlobalEvents.Node.RegisterEventHandler<SharedClockworkTriggerEvent>(OnSharedClockworkTrigger);
        }

        void OnDestroy()
        {
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.RemoveEventHandler<SharedClockworkTriggerEvent>(OnSharedClockworkTrigger);
            }
        }
    }
}
