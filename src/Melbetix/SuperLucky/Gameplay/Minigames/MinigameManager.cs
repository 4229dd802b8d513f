// Runs a minigame's timer: counts down from its duration, announces the time's end, restarts on request, and ends the minigame with a result.
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Minigames
{
    public class MinigameManager : MonoBehaviour
    {
        public enum MinigameEndResult
        {
            Win,
            Lose
        }

        public class MinigameTimerEnd
        {
        }

        public class RestartMinigameTimer
        {
        }

        public class EndMinigameEvent
        {
            public EndMinigameEvent(MinigameEndResult result)
            {
                Result = result;
            }

            public MinigameEndResult Result { get; private set; }
        }

        public class MinigameOverEvent
        {
            public MinigameOverEvent(MinigameEndResult result)
            {
                Result = result;
            }

            public MinigameEndResult Result { get; private set; }
        }

        [SerializeField] private float _duration = 60f;

        private bool _running;

        public float TimeRemaining { get; private set; }

        /// <summary>
        /// Null until the first EndMinigameEvent, and holds that first result afterwards.
        /// </summary>
        public MinigameEndResult? Result { get; private set; }

        private void Awake()
        {
            // -1 marks that no countdown has started; Start begins the first one.
            TimeRemaining = -1f;
            // The handlers are removed in OnDestroy, but only while GlobalEvents still exists.
            GlobalEvents.Node.RegisterEventHandler<RestartMinigameTimer>(OnRestartTimer);
            GlobalEvents.Node.RegisterEventHandler<EndMinigameEvent>(OnEndMinigame);
        }

        private void Start()
        {
            // Calls the handler directly with null, which works because the handler never reads
            // its argument.
            OnRestartTimer(null);
        }

        private void OnDestroy()
        {
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.RemoveEventHandler<RestartMinigameTimer>(OnRestartTimer);
                GlobalEvents.Node.RemoveEventHandler<EndMinigameEvent>(OnEndMinigame);
            }
        }

        private void Update()
        {
            if (!_running)
                return;

            // The clamp keeps TimeRemaining at 0 rather than negative; clearing _running means
            // MinigameTimerEnd is sent once, and it neither sets Result nor ends the minigame
            // itself.
            TimeRemaining = Mathf.Max(0f, TimeRemaining - Time.deltaTime);
            if (TimeRemaining <= 0f)
            {
                _running = false;
                GlobalEvents.Node.SendExplicitEvent(new MinigameTimerEnd());
            }
        }

        private void OnRestartTimer(RestartMinigameTimer e)
        {
            // Once a result exists, restart requests are ignored, so the timer cannot run again
            // after the end.
            if (Result.HasValue)
                return;
            TimeRemaining = _duration;
            _running = true;
        }

        private void OnEndMinigame(EndMinigameEvent e)
        {
            // Only the first end request counts, so MinigameOverEvent is sent once and Result
            // never changes afterwards.
            if (Result.HasValue)
                return;
            _running = false;
            Result = e.Result;
            UnityEngine.Debug.Log("Minigame over: " + e.Result);
            GlobalEvents.Node.SendExplicitEvent(new MinigameOverEvent(e.Result));
        }
    }
}
