/*
 * Runs the rounds of the shooting gallery and keeps its score, driven by global events. Hits on
 * targets add that target's reward or penalty to a running total, which is then sent out again as
 * PointsScoredEvent. A round ends when the minigame timer expires, when ammo stays at or below
 * zero for a short delay, or, if enabled, when every non-penalty target is gone. Update counts
 * down the gap between rounds and starts the next one, and the round state guards EndRound so that
 * repeated end triggers act only once per round. After the last round the state stays Ended and an
 * EndMinigameEvent is sent.
 */
using System.Collections;
using UnityEngine;
using Melbetix.Unity.Events;

namespace Melbetix.SuperLucky.Gameplay.Minigames.ShootingGallery
{
    public class ShootingGalleryManager : MonoBehaviour
    {
        public enum RoundState
        {
            WaitingToStart,
            Started,
            Ended,
            Invalid = -1
        }

        #region Events
        public class HitTargetEvent : CoreEvent
        {
            public ShootingGalleryTarget TargetHit { get; private set; }
            public HitTargetEvent(ShootingGalleryTarget targetHit)
            {
                TargetHit = targetHit;
            }
        }

        public class PointsScoredEvent : CoreEvent
        {
            public int PointsScored { get; private set; }
            public ShootingGalleryTarget SourceTarget { get; private set; }
            public PointsScoredEvent(int pointsScored, ShootingGalleryTarget sourceTarget)
            {
                PointsScored = pointsScored;
                SourceTarget = sourceTarget;
            }
        }

        public class RoundStartEvent : CoreEvent
        {
            public RoundStartEvent() {}
        }

        public class RoundEndEvent : CoreEvent
        {
            public RoundEndEvent() {}
        }

        public class TargetSpawnedEvent : CoreEvent
        {
            public ShootingGalleryTarget Target { get; private set; }
            public TargetSpawnedEvent(ShootingGalleryTarget target)
            {
                Target = target;
            }
        }

        public class TargetDestroyedEvent : CoreEvent
        {
            public ShootingGalleryTarget Target { get; private set; }
            public TargetDestroyedEvent(ShootingGalleryTarget target)
            {
                Target = target;
            }
        }

        public class CannonFiredEvent : CoreEvent
        {
            public int AmmoUsed { get; private set; }
            public CannonFiredEvent(int ammoUsed)
            {
                AmmoUsed = ammoUsed;
            }
        }

        public class AmmoAmountChangedEvent : CoreEvent
        {
            public int NewAmmoCount { get; private set; }
            public int ChangedAmount { get; private set; }
            public ShootingGalleryTarget SourceTarget { get; private set; }
            public AmmoAmountChangedEvent(int newAmmoCount, int amountChanged, ShootingGalleryTarget sourceTarget)
            {
                NewAmmoCount = newAmmoCount;
                ChangedAmount = amountChanged;
                SourceTarget = sourceTarget;
            }
        }
        #endregion

        public float RoundStartTimer => _roundStartTimer;
        public int RoundsLeft => _roundsLeft;
        /// <summary>
        /// Counts rounds started so far. With _numRounds 3, the first StartRound leaves _roundsLeft
        /// at 2, so this returns 1.
        /// </summary>
        public int RoundNumber => _numRounds - _roundsLeft;
        public int NumRounds => _numRounds;
        public bool CanRoundEnd => _roundState == RoundState.Started;
        /// <summary>
        /// The timer starts at zero and _roundState starts at WaitingToStart, so this is already
        /// true on the first Update and round one starts at once.
        /// </summary>
        public bool CanStartRound => _roundState == RoundState.WaitingToStart && _roundStartTimer <= 0.0f;

        [UnityEngine.SerializeField] private int _numRounds = 1;
        [UnityEngine.SerializeField] private float _timeBetweenRounds = 5.0f;
        [UnityEngine.SerializeField] private float _delayBeforeEndRoundCheck = 2.5f;
        /// <summary>
        /// Read in Awake and OnDestroy to decide whether target spawn and destroy events are
        /// counted at all.
        /// </summary>
        [UnityEngine.SerializeField] private bool _roundEndsWhenAllTargetsDestroyed;
        private ShootingGalleryAmmoManager _ammoManager;
        /// <summary>
        /// Starts at WaitingToStart, the enum's default value.
        /// </summary>
        private RoundState _roundState;
        private int _pointTotal;
        /// <summary>
        /// Holds the pending delayed ammo check so that a later ammo change can cancel it.
        /// </summary>
        private UnityEngine.Coroutine _checkRoundEndsCoroutine;
        /// <summary>
        /// Counts live non-penalty targets. It is only kept up to date when
        /// _roundEndsWhenAllTargetsDestroyed is set.
        /// </summary>
        private int _currentTargetCount;
        private int _roundsLeft;
        private float _roundStartTimer;

        private void Awake()
        {
            // Handlers are registered in Awake, ahead of the Start of targets loaded with the
            // scene, so their TargetSpawnedEvent is not missed.
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.RegisterEventHandler<HitTargetEvent>(OnHitTargetEvent);
                GlobalEvents.Node.RegisterEventHandler<AmmoAmountChangedEvent>(OnAmmoAmountChangedEvent);
                GlobalEvents.Node.RegisterEventHandler<MinigameManager.MinigameTimerEnd>(OnMinigameTimerEnd);
                if (_roundEndsWhenAllTargetsDestroyed)
                {
                    GlobalEvents.Node.RegisterEventHandler<TargetSpawnedEvent>(OnTargetSpawnedEvent);
                    GlobalEvents.Node.RegisterEventHandler<TargetDestroyedEvent>(OnTargetDestroyedEvent);
                }
            }
        }

        private void Start()
        {
            _ammoManager = FindObjectOfType<ShootingGalleryAmmoManager>();
            // Clamps the count so that at least one round is played even when _numRounds is zero
            // or negative.
            _roundsLeft = Mathf.Max(1, _numRounds);
        }

        private void OnDestroy()
        {
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.RemoveEventHandler<HitTargetEvent>(OnHitTargetEvent);
                GlobalEvents.Node.RemoveEventHandler<AmmoAmountChangedEvent>(OnAmmoAmountChangedEvent);
                GlobalEvents.Node.RemoveEventHandler<MinigameManager.MinigameTimerEnd>(OnMinigameTimerEnd);
                if (_roundEndsWhenAllTargetsDestroyed)
                {
                    GlobalEvents.Node.RemoveEventHandler<TargetSpawnedEvent>(OnTargetSpawnedEvent);
                    GlobalEvents.Node.RemoveEventHandler<TargetDestroyedEvent>(OnTargetDestroyedEvent);
                }
            }
        }

        private void Update()
        {
            // The timer keeps falling in every state. It only matters while waiting, and EndRound
            // resets it to _timeBetweenRounds.
            _roundStartTimer -= Time.deltaTime;
            if (CanStartRound)
            {
                StartRound();
            }
        }

        public int GetPointTotal()
        {
            return _pointTotal;
        }

        private void ScorePoints(int points, ShootingGalleryTarget sourceTarget)
        {
            _pointTotal += points;
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.SendExplicitEvent(new PointsScoredEvent(points, sourceTarget));
            }
        }

        private void OnHitTargetEvent(HitTargetEvent e)
        {
            var hitTarget = e.TargetHit;
            // Penalty targets add PointPenalty, which defaults to -10 on the target, so the total
            // can drop below zero.
            var pointsScored = hitTarget.IsPenalty ? hitTarget.PointPenalty : hitTarget.PointReward;
            ScorePoints(pointsScored, hitTarget);
        }

        private void OnTargetSpawnedEvent(TargetSpawnedEvent e)
        {
            if (!e.Target.IsPenalty)
            {
                _currentTargetCount++;
            }
        }

        private void OnTargetDestroyedEvent(TargetDestroyedEvent e)
        {
            if (!e.Target.IsPenalty)
            {
                _currentTargetCount--;
            }

            // This check runs after every destroy. A penalty target destroyed when no normal
            // targets remain also ends the round, and EndRound ignores the call outside a started
            // round.
            if (_currentTargetCount <= 0)
            {
                EndRound(MinigameManager.MinigameEndResult.Win);
            }
        }

        private void OnAmmoAmountChangedEvent(AmmoAmountChangedEvent e)
        {
            // Any ammo change cancels a pending check, so ammo gained during the delay keeps the
            // round going. A new check starts only when the new count is zero or less.
            if (_checkRoundEndsCoroutine != null)
            {
                StopCoroutine(_checkRoundEndsCoroutine);
            }

            if (e.NewAmmoCount <= 0)
            {
                _checkRoundEndsCoroutine = StartCoroutine(CheckEndRound());
            }
        }

        private void OnMinigameTimerEnd(MinigameManager.MinigameTimerEnd e)
        {
            EndRound(MinigameManager.MinigameEndResult.Win);
        }

        private void StartRound()
        {
            // Decrementing at the start leaves _roundsLeft at zero during the final round, which
            // is how EndRound knows not to schedule another.
            _roundsLeft--;
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.SendExplicitEvent(new RoundStartEvent());
                GlobalEvents.Node.SendExplicitEvent(new MinigameManager.RestartMinigameTimer());
            }

            _roundState = RoundState.Started;
        }

        private IEnumerator CheckEndRound()
        {
            // After the delay, ammo is read again from the ammo manager instead of the event's
            // value. Without an ammo manager this never ends the round.
            yield return new WaitForSeconds(_delayBeforeEndRoundCheck);
            if (_ammoManager != null && _ammoManager.GetAmmoCount() <= 0)
            {
                EndRound(MinigameManager.MinigameEndResult.Win);
            }
        }

        private void EndRound(MinigameManager.MinigameEndResult result)
        {
            // Only a started round can end, which drops duplicate end triggers coming from the
            // timer, ammo and target events.
            if (!CanRoundEnd)
            {
                return;
            }

            // Example with _numRounds 2: round one leaves _roundsLeft at 1, so this branch waits
            // _timeBetweenRounds seconds before Update starts round two. Ending round two finds 0
            // and goes to Ended.
            if (_roundsLeft > 0)
            {
                _roundStartTimer = _timeBetweenRounds;
                _roundState = RoundState.WaitingToStart;
                if (GlobalEvents.HasInstance)
                {
                    GlobalEvents.Node.SendExplicitEvent(new RoundEndEvent());
                }
            }
            else
            {
                // Nothing here moves the state out of Ended, so no further rounds start.
                _roundState = RoundState.Ended;
                if (GlobalEvents.HasInstance)
                {
                    GlobalEvents.Node.SendExplicitEvent(new MinigameManager.EndMinigameEvent(result));
                }
            }
        }
    }
}
