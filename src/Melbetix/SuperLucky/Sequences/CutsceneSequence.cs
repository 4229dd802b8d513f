/*
 * Play runs as a coroutine. It registers the cutscene in a static list shared by all cutscenes,
 * takes control, locks the player's position and fires the animator trigger. It then waits
 * _duration seconds and undoes those steps in reverse order before marking the cutscene played and
 * sending the end trigger. StartSequence is the single gate for both ways in: the trigger collider
 * and the shared trigger registered in Start.
 */
using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky.Gameplay.GameProgress;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Sequences
{
    // A cutscene started by the player entering its trigger or by a shared trigger, once its progress requirements
    // are met: it holds the player for its duration, counts as an active cutscene and sends its end trigger.
    public class CutsceneSequence : PlayerControlOverride
    {
        /// <summary>
        /// Holds any Unity object that counts as an active cutscene; destroyed entries are pruned
        /// whenever HasActiveCutscene is read.
        /// </summary>
        private static readonly List<Object> ActiveCutscenes = new List<Object>();

        [SerializeField] private List<GameProgressRequirement> _progressRequirements = new List<GameProgressRequirement>();
        [SerializeField] private string _startTrigger;
        [SerializeField] private string _endTrigger;
        [SerializeField] private float _duration = 3f;
        [SerializeField] private Animator _animator;
        [SerializeField] private string _animTrigger;
        [SerializeField] private bool _playOnce = true;

        private bool _playing;
        private bool _played;

        public static bool HasActiveCutscene
        {
            get
            {
                // Unity's overloaded == makes destroyed objects compare equal to null, so this
                // removes them.
                ActiveCutscenes.RemoveAll(o => o == null);
                return ActiveCutscenes.Count > 0;
            }
        }

        public static void AddActiveCutscene(Object cutscene)
        {
            // Duplicates are ignored, so a single RemoveActiveCutscene call is enough to clear an
            // entry.
            if (cutscene != null && !ActiveCutscenes.Contains(cutscene))
            {
                ActiveCutscenes.Add(cutscene);
            }
        }

        public static void RemoveActiveCutscene(Object cutscene)
        {
            ActiveCutscenes.Remove(cutscene);
        }

        public int GameProgressRequirementCount
        {
            get { return _progressRequirements.Count; }
        }

        public GameProgressRequirement GetProgressRequirement(int index)
        {
            return _progressRequirements[index];
        }

        public void AddStartSequenceListener(string trigger)
        {
            if (!string.IsNullOrEmpty(trigger))
            {
                // A null or empty name registers nothing.
                SharedTrigger.Listen(this, StartSequence, trigger);
            }
        }

        private void Start()
        {
            AddStartSequenceListener(_startTrigger);
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.CompareTag("Player"))
            {
                StartSequence();
            }
        }

        public void StartSequence()
        {
            // _playing blocks a second start while the cutscene runs. With _playOnce set, _played
            // blocks any start after the first complete run, and a run counts only once its wait
            // has ended.
            if (_playing || (_playOnce && _played) || !GameProgressRequirement.AreAllPrerequisitesComplete(_progressRequirements))
            {
                return;
            }
            StartCoroutine(Play());
        }

        private IEnumerator Play()
        {
            _playing = true;
            AddActiveCutscene(this);
            // The player is read once so the lock is removed from the same instance it was added
            // to.
            var player = PlayerController.Instance;
            TakeControl();
            if (player != null)
            {
                player.AddPositionLock(this);
            }
            if (_animator != null && !string.IsNullOrEmpty(_animTrigger))
            {
                _animator.SetTrigger(_animTrigger);
            }
            // WaitForSeconds follows scaled time, so slow-downs through Time.timeScale stretch the
            // cutscene and a time scale of zero holds it.
            yield return new WaitForSeconds(_duration);
            if (player != null)
            {
                player.RemovePositionLock(this);
            }
            ReleaseControl();
            RemoveActiveCutscene(this);
            _playing = false;
            _played = true;
            if (!string.IsNullOrEmpty(_endTrigger))
            {
                SharedTrigger.Send(_endTrigger, gameObject);
            }
        }

        private void OnDestroy()
        {
            // Destroying the component stops its coroutine, so a cutscene destroyed mid-run leaves
            // the active list here.
            RemoveActiveCutscene(this);
        }
    }
}
