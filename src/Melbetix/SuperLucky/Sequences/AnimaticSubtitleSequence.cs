/*
 * Shows timed, localized subtitles over a cinematic once a shared trigger fires, but only if the
 * subtitle setting or the force flag is on at that moment. Start hides the canvas and listens for
 * the trigger. BeginSubtitles records the start time and shows the canvas. Update then walks
 * Subtitles in list order: it sets each entry's localization term after its StartTime and clears
 * the text after StartTime plus Duration. Once the index passes the last entry, it hides the
 * canvas.
 */
using System.Collections.Generic;
using Melbetix.Unity.Events;
using I2.Loc;
using TMPro;
using UnityEngine;
namespace Melbetix.SuperLucky.Sequences
{
    public class AnimaticSubtitleSequence : MonoBehaviour
    {
        [System.Serializable]
        public class SubtitleEntry
        {
            public string StringToDisplay;
            public float StartTime;
            public float Duration;

            [HideInInspector]
            public bool IsDisplaying;
        }


        [SerializeField]
        private Canvas _subtitleScreenCanvas;

        [SerializeField]
        private TextMeshProUGUI _subtitleText;

        [SerializeField]
        private Localize _subtitleTextLoc;

        public List<SubtitleEntry> Subtitles = new List<SubtitleEntry>();

        [SerializeField]
        private string _beginSubtitlesOnTrigger = "HubIntro_CinematicStarted";

        /// <summary>
        /// Only the entry at this index is checked each frame, so Subtitles must be sorted by
        /// StartTime.
        /// </summary>
        private int _currentSubtitleIndex = 0;
        private float _startTime = 0f;
        private bool _forceSubtitles;

        private bool _displayingSubtitles;

        private bool SubtitlesEnabled()
        {
            return PersistentSettings.Instance.SubtitlesEnabled || _forceSubtitles;
        }

        void Start()
        {
            _subtitleScreenCanvas.enabled = false;
            ClearSubtitle();
            SharedTrigger.Listen(this, BeginSubtitles, _beginSubtitlesOnTrigger);
        }

        void BeginSubtitles()
        {
            if (!SubtitlesEnabled())
            {
                return;
            }

            _startTime = Time.time;
            _displayingSubtitles = true;
            _subtitleScreenCanvas.enabled = true;
        }

        void ClearSubtitle()
        {
            _subtitleText.SetText(string.Empty);
        }

        void SetSubtitle(string subtitle)
        {
            _subtitleTextLoc.SetTerm(subtitle);
        }

        void Update()
        {
            if (_displayingSubtitles)
            {
                float currentTime = Time.time - _startTime;
                SubtitleEntry entry = Subtitles[_currentSubtitleIndex];

                // Showing and hiding are exclusive within a frame. With StartTime 2 and Duration
                // 3, the term is set after 2 s and the text is cleared after 5 s, each on a
                // separate frame.
                if (currentTime > entry.StartTime && !entry.IsDisplaying)
                {
                    SetSubtitle(Subtitles[_currentSubtitleIndex].StringToDisplay);
                    entry.IsDisplaying = true;
                }
                else if (currentTime > entry.StartTime + entry.Duration && entry.IsDisplaying)
                {
                    ClearSubtitle();
                    ++_currentSubtitleIndex;
                }
                
                if (_currentSubtitleIndex >= Subtitles.Count)
                {
                    _displayingSubtitles = false;
                    _subtitleScreenCanvas.enabled = false;
                }
            }
        }
    }
}
