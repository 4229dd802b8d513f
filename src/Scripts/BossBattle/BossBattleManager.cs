/*
 * Tracks a boss fight as two separate values: a phase that steps forward through the BossPhase
 * enum, and a named state checked against a list of allowed names. InitValidStates can fill that
 * list from any enum's member names, and Awake accepts the serialized initial state only if it
 * appears there. Phase and state changes are announced as explicit events carrying the previous
 * and next values. State changes and defeat also fire a shared trigger, named after the new state
 * or the configured defeat trigger.
 */
using UnityEngine;
using Melbetix.Unity.Events;
using Melbetix.SuperLucky.EditorHelpers;

namespace Melbetix.SuperLucky.Gameplay.BossBattle
{
    public class BossBattleManager : Element
    {
        /// <summary>
        /// Count equals the number of real phases (4) and marks the end for GoToNextPhase; Invalid
        /// is -1, so it never collides with a real phase.
        /// </summary>
        public enum BossPhase : int
        {
            Phase1,
            Phase2,
            Phase3,
            Phase4,

            Count,
            Invalid = -1,
        }

        /// <summary>
        /// IsState compares these names exactly, so casing must match.
        /// </summary>
        [SerializeField, ReadOnly] private string[] _validStates;
        [SerializeField] private string _initialState;
        [SharedTrigger(VisualLinkType.Trigger, true)]
        private string _bossDefeatedTriggerToSend = "Boss_Dead";

        private string _currentState;
        /// <summary>
        /// Phase and state are independent; moving one never moves the other.
        /// </summary>
        private BossPhase _currentBossPhase = BossPhase.Phase1;

        #region Events

        public class BossPhaseChangedEvent : CoreEvent
        {
            public BossPhaseChangedEvent(BossPhase prev, BossPhase next)
            {
                PreviousPhase = prev;
                NextPhase = next;
            }

            public BossPhase PreviousPhase { get; private set; }
            public BossPhase NextPhase { get; private set; }
        }

        public class BossStateChangedEvent : CoreEvent
        {
            public BossStateChangedEvent(string prev, string next)
            {
                PreviousState = prev;
                NextState = next;
            }

            public string PreviousState { get; private set; }
            public string NextState { get; private set; }
            /// <summary>
            /// Compares by string value, so re-entering the state already held reports false.
            /// </summary>
            public bool StateChanged => PreviousState != NextState;
        }

        public class BossDefeatedEvent : CoreEvent
        {
        }

        #endregion

        private void Awake()
        {
            Initialize();
        }
		
        private void Initialize()
        {
            // The name list must already be filled when Awake runs, because this check reads it
            // then.
            if (IsState(_initialState))
            {
                _currentState = _initialState;
            }
            else
            {
                // _currentState stays null here until a later GoToState succeeds.
                Melbetix.Unity.Debug.DebugMelbetix.LogError("[BossBattleManager] Invalid initial state set.");
            }
        }

        public void InitValidStates(System.Type enumType)
        {
            // A non-enum type is ignored, and the existing list is kept.
            if (!enumType.IsEnum)
            {
                return;
            }

            string[] validStates = System.Enum.GetNames(enumType);
            _validStates = new string[validStates.Length];

            for (int i = 0; i < _validStates.Length; i++)
            {
                _validStates[i] = validStates[i];
            }
        }

        public void GoToNextPhase()
        {
            BossPhase prevPhase = _currentBossPhase;
            // Example: Phase2 (1) becomes Phase3 (2); from Phase4 the value becomes Count (4),
            // which logs the error below.
            _currentBossPhase++;

            if (_currentBossPhase >= BossPhase.Count)
            {
                Melbetix.Unity.Debug.DebugMelbetix.LogError("[BossBattleManager] Call made to GoToNextPhase() resulted in going beyond valid phases.");
            }

            Events.SendExplicitEvent(new BossPhaseChangedEvent(prevPhase, _currentBossPhase));
        }

        public BossPhase GetCurrentPhase()
        {
            return _currentBossPhase;
        }

        public string GetCurrentState()
        {
            return _currentState;
        }

        public bool IsInState(string stateName)
        {
            return _currentState == stateName;
        }

        public void GoToState(string newState)
        {
            if (!IsState(newState))
            {
                // Unknown names leave the state unchanged and send neither an event nor a trigger.
                return;
            }

            string prevState = _currentState;
            _currentState = newState;

            // Sent even when newState equals the old state; listeners can test StateChanged.
            Events.SendExplicitEvent(new BossStateChangedEvent(prevState, _currentState));
            Melbetix.Unity.Events.SharedTrigger.Send(newState, gameObject, ClockworkTriggerType.Manual);
        }

        public void OnBossDefeated()
        {
            // Phase and state are left as they are; only notifications go out.
            Events.SendExplicitEvent(new BossDefeatedEvent());
            Melbetix.Unity.Events.SharedTrigger.Send(_bossDefeatedTriggerToSend, gameObject, ClockworkTriggerType.Manual);
        }

        private bool IsState(string state)
        {
            for (int i = 0; i < _validStates.Length; i++)
            {
                if (_validStates[i] == state)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
