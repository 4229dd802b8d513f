/*
 * Generic table of callbacks keyed by state. DoAction runs the action bound to a state. Setting
 * State to a different non-null value first runs the general transition action for the new state,
 * then any explicit action bound to the old-to-new pair. Exceptions from callbacks are logged and
 * swallowed, so a failing general action does not prevent the explicit one. Binding again for the
 * same key replaces the earlier action.
 */
using System;
using System.Collections.Generic;

namespace Melbetix.SuperLucky.Gameplay.Cutscenes.NPCUtil
{
    public class StateBasedActionController<T>
    {
        private Dictionary<T, Action> _actions = new Dictionary<T, Action>();

        private Dictionary<T, Action> _transitionActions = new Dictionary<T, Action>();
        private Dictionary<T, Dictionary<T, Action>> _explicitTransitionActions = new Dictionary<T, Dictionary<T, Action>>();

        private T _currentState = default(T); 

        public StateBasedActionController(T startingState = default(T))
        {
            _currentState = startingState;
        }

        public T State
        {
            get
            {
                return _currentState;
            }

            set
            {
                // Null values are ignored. For value types this comparison is always false, so
                // this check only affects reference types.
                if (value == null)
                {
                    return;
                }

                // Assigning an equal value fires nothing. Moving from a null state fires only the
                // general action, because DoTransition skips the explicit stage when from is null.
                if (_currentState == null || !_currentState.Equals(value))
                {
                    T previousState = _currentState;
                    // State is updated before the callbacks run, so they read the new value.
                    _currentState = value;
                    DoTransition(previousState, _currentState);
                }
            }
        }

        /// <summary>
        /// Register an action to be triggered when StateBasedAction.DoAction() is called.
        /// </summary>
        public void BindAction(T state, Action action)
        {
            // Dictionary keys cannot be null, so a null state is silently ignored.
            if(state == null)
            {
                return;
            }

            _actions[state] = action;
        }

        /// <summary>
        /// Register an action to be triggered when StateBasedAction.State is set and state differs.
        /// </summary>
        public void BindTransition(T state, Action action)
        {
            if (state == null)
            {
                return;
            }

            _transitionActions[state] = action;
        }

        /// <summary>
        /// Register an action to be triggered when StateBasedAction.State is set from a previous state and state is different. Explicit is triggered after a normal transition.
        /// </summary>
        public void BindTransition(T from, T to, Action action)
        {
            if(from == null)
            {
                return;
            }

            if(to == null)
            {
                return;
            }

            Dictionary<T, Action> fromDictionary;
            // The inner table for a source state is created the first time a pair is bound from
            // that state.
            if(!_explicitTransitionActions.TryGetValue(from, out fromDictionary))
            {
                fromDictionary = new Dictionary<T, Action>();
                _explicitTransitionActions[from] = fromDictionary;
            }

            fromDictionary[to] = action;
        }

        /// <summary>
        /// DoTransition can also be called directly. In that case State is not changed, and from
        /// and to are not compared, so passing an equal pair still fires both stages.
        /// </summary>
        public void DoTransition(T from, T to)
        {
            if(to == null)
            {
                return;
            }

            try
            {
                Action generalAction;
                if (_transitionActions.TryGetValue(to, out generalAction) && generalAction != null)
                {
                    generalAction();
                }
            }
            catch (Exception e)
            {
                Melbetix.Unity.Debug.DebugMelbetix.LogException(e);
            }

            try
            {
                // The return exits the whole method, which is safe because the general stage has
                // already run.
                if (from == null)
                {
                    return;
                }

                Dictionary<T, Action> explicitTransitions;
                if (!_explicitTransitionActions.TryGetValue(from, out explicitTransitions))
                {
                    return;
                }

                Action explicitAction;
                if (!explicitTransitions.TryGetValue(to, out explicitAction))
                {
                    return;
                }

                if (explicitAction == null)
                {
                    return;
                }

                explicitAction();
            }
            catch (Exception e)
            {
                Melbetix.Unity.Debug.DebugMelbetix.LogException(e);
            }
        }

        public void DoAction()
        {
            // Runs the action bound to whatever State holds at the moment of the call.
            DoAction(State);
        }

        public void DoAction(T state)
        {
            try
            {
                if (state == null)
                {
                    return;
                }

                Action theAction;
                if (!_actions.TryGetValue(state, out theAction))
                {
                    return;
                }

                if (theAction == null)
                {
                    return;
                }

                theAction();
            }
           catch (Exception e)
            {
                Melbetix.Unity.Debug.DebugMelbetix.LogException(e);
            }
        }
    }
}
