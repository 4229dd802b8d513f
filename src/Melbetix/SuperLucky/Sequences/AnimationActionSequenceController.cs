/*
 * Plays a list of AnimationActionSequences, one item at a time, through the
 * AnimationActionController on the same object. Start moves to sequence 0. DoNextSequence resets
 * the item index and calls DoNextAction, which starts a DoAction coroutine for the next item.
 * DoAction waits the activation step's WaitBefore, runs the action, then waits its WaitAfter and
 * the item's WaitAfter. It then stores the next step in _updateAction, which Update runs once no
 * DoAction is pending and the controller is not paused. Waits count seconds or, in beat mode,
 * ON_MUSIC_BEAT events.
 */
using System.Collections.Generic;
using System.Collections;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Sequences
{
    [RequireComponent(typeof(AnimationActionController))]
    public class AnimationActionSequenceController : MonoBehaviour
    {
        public bool IsPaused { get; private set; }

        [SerializeField]
        private bool _loopAfterLastSequence;

        [SerializeField]
        private bool _moveForwardOnMusicBeats = false;

        [SerializeField]
        private AnimationActionSequence[] _sequences;

        private AnimationActionSequence _currentSequence;
        private AnimationActionController _controller;
        private int _currentActionIndex;
        private int _currentSequenceIndex;
        /// <summary>
        /// Number of DoAction coroutines still running; DoNextAction and DoNextSequence defer while
        /// it is above zero.
        /// </summary>
        private int _waitLock;
        private bool _waitingForDuration;
        /// <summary>
        /// Set when DoNextSequence is called while an item is running, so the finishing DoAction
        /// schedules DoNextSequence instead of DoNextAction.
        /// </summary>
        private bool _wantsToDoNextSequence;
        private bool _hadBeat;
        private System.Action _updateAction;
        private Coroutine _activeActionRoutine;

        private void StopActionRoutine()
        {
            if (_activeActionRoutine != null)
            {
                StopCoroutine(_activeActionRoutine);
                _activeActionRoutine = null;
            }
            // A stopped DoAction never reaches its decrement, so the lock is reset here rather
            // than left above zero.
            _waitLock = 0;
            _waitingForDuration = false;
        }

        public void SetMoveForwardOnMusicBeats(bool state)
        {
            _moveForwardOnMusicBeats = state;
        }

        /// <summary>
        /// Drops the running item without scheduling another; a later DoNextAction or
        /// DoNextSequence clears the pause and continues.
        /// </summary>
        public void Pause()
        {
            IsPaused = true;
            StopActionRoutine();
        }

        public void Resume()
        {
            IsPaused = false;
        }

        IEnumerator WaitForTimeOrBeats(float durationOrBeats)
        {
            if (_moveForwardOnMusicBeats)
            {
                // Each beat subtracts one, so a wait of 2.5 ends on the third beat (2.5, 1.5, 0.5,
                // -0.5). StopWaiting does not shorten this loop.
                while (durationOrBeats > 0f)
                {
                    if (_hadBeat)
                    {
                        _hadBeat = false;
                        durationOrBeats -= 1;
                    }
                    else
                    {
                        yield return null;
                    }
                }
            }
            else
            {
                _waitingForDuration = true;

                float endTime = Time.time + durationOrBeats;
                while (_waitingForDuration && Time.time < endTime)
                {
                    yield return null;
                }
            }
        }

        IEnumerator DoAction(AnimationActionSequence.SequenceItem sequenceItem)
        {
            ++_waitLock;
            AnimationAction action = _controller.GetAction(sequenceItem.ActionId);
            if (action != null)
            {
                if (action.ActivationAction.WaitBefore > 0f)
                {
                    yield return StartCoroutine(WaitForTimeOrBeats(action.ActivationAction.WaitBefore));
                }

                try
                {
                    _controller.DoActionImmediate(sequenceItem.ActionId);
                }
                catch (System.Exception e)
                {
                    DebugMelbetix.LogError("Caught exception in DoAction on AnimationActionSequenceController!");
                    DebugMelbetix.LogException(e);
                }

                if (action.ActivationAction.WaitAfter > 0f)
                {
                    yield return StartCoroutine(WaitForTimeOrBeats(action.ActivationAction.WaitAfter));
                }
                else if(action.ActivationAction.WaitAfter < 0f)
                {
                    // A negative WaitAfter holds the item until StopWaiting is called.
                    _waitingForDuration = true;
                    while (_waitingForDuration)
                    {
                        yield return null;
                    }
                }

                
            }

            if (sequenceItem.WaitAfter > 0f)
            {
                yield return StartCoroutine(WaitForTimeOrBeats(sequenceItem.WaitAfter));
            }

            --_waitLock;

            if (_wantsToDoNextSequence)
            {
                _updateAction = DoNextSequence;
            }
            else
            {
                _updateAction = DoNextAction;
            }
        }

        public void StopWaiting()
        {
            _waitingForDuration = false;
        }

        public void DoNextAction()
        {
            Resume();

            if (_waitLock > 0)
            {
                return;
            }

            if (_currentSequence == null && _currentSequenceIndex < _sequences.Length)
            {
                _currentSequence = _sequences[_currentSequenceIndex];
                _currentSequenceIndex = 0;
            }

            if (_currentSequence != null)
            {
                _currentActionIndex++;
                // Past the last item, a looping sequence restarts at item 0 and any other sequence
                // hands over to the next one.
                if (_currentActionIndex >= _currentSequence.SequenceItemCount)
                {
                    if (_currentSequence.ShouldLoopSequence)
                    {
                        // restart
                        _currentActionIndex = 0;
                    }
                    else
                    {
                        DoNextSequence();
                        return;
                    }
                }

                if (_currentActionIndex < _currentSequence.SequenceItemCount)
                {
                    StopActionRoutine();
                    _activeActionRoutine = StartCoroutine(DoAction(_currentSequence.GetSequenceItem(_currentActionIndex)));
                }
            }
        }

        public void DoNextSequence()
        {
            Resume();
            if (_waitLock > 0)
            {
                _wantsToDoNextSequence = true;
                return;
            }

            _wantsToDoNextSequence = false;
            _currentSequenceIndex++;
            // With two sequences and no looping, the index reaches 2 and _currentSequence becomes
            // null, so DoNextAction starts nothing and playback ends.
            if (_loopAfterLastSequence && _currentSequenceIndex >= _sequences.Length)
            {
                _currentSequenceIndex = 0;
            }

            if (_currentSequenceIndex < _sequences.Length)
            {
                _currentSequence = _sequences[_currentSequenceIndex];
            }
            else
            {
                _currentSequence = null;
            }

            // Set to -1 so the increment in DoNextAction lands on item 0.
            _currentActionIndex = -1;
            DoNextAction();
        }

        /// <summary>
        /// Uses a flag rather than a counter, so several beats that arrive before the wait loop
        /// consumes one count once. Beats during a game pause are ignored.
        /// </summary>
        void OnMusicBeat()
        {
            // no double-beats
            if(_moveForwardOnMusicBeats && !TimeController.IsGamePaused())
                _hadBeat  = true;
        }

        void Update()
        {
            if (_waitLock == 0 && _updateAction != null && !IsPaused)
            {
                // Cleared before the call so the action can schedule the next step without it
                // being overwritten.
                var action = _updateAction;
                _updateAction = null;
                action();
            }
        }

        void Start()
        {
            Melbetix.Unity.Events.GlobalEvents.Node.RegisterEventHandler("ON_MUSIC_BEAT", OnMusicBeat);
            _controller = GetComponent<AnimationActionController>();
            // Set to -1 so the first DoNextSequence moves to sequence 0.
            _currentSequenceIndex = -1;
            DoNextSequence();
        }

        void OnDestroy()
        {
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.RemoveEventHandler("ON_MUSIC_BEAT", OnMusicBeat);
            }
        }
    }
}
