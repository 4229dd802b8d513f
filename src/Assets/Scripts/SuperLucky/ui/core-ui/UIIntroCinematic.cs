/*
 * Plays a list of video clips in order, each with an optional audio event and frame-timed
 * subtitles, then can unlock an achievement, set a blackboard flag and load a scene. Start runs
 * the DoVideoSequence coroutine when enabled and there is at least one clip. The VideoPlayer
 * callbacks only set flags or step subtitles, and the coroutine polls those flags each frame. For
 * each clip it prepares, plays, and waits for the end, an error or a cancel, then stops audio and
 * video. Start calls Game.EnsureSetup whether or not the sequence runs.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using Melbetix.SuperLucky.Achievements;
using Melbetix.SuperLucky.Records;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;
using TMPro;
using UnityEngine;
using UnityEngine.Video;

namespace Melbetix.SuperLucky.Ui
{
    using Game = global::Game;
    public class UIIntroCinematic : MonoBehaviour
    {
        // Singleton
        public static UIIntroCinematic Instance { get; private set; }

        /// <summary>
        /// A subtitle shown from StartFrame until EndFrame. Entries in a clip are used strictly in
        /// list order, so they must be sorted by frame and must not overlap.
        /// </summary>
        [System.Serializable]
        public class SubtitleEntry
        {
            public int StartFrame;
            public int EndFrame;
            public string StringToDisplay;
        }

        [System.Serializable]
        public class VideoClipDefinition
        {
            public VideoClip VideoToShow;
            public string AudioFileToPlay;
            public List<SubtitleEntry> Subtitles;
        }

        [SerializeField]
        private List<VideoClipDefinition> _videosToShowWithSubtitles = new List<VideoClipDefinition>();
        [SerializeField]
        private TextMeshPro _subtitleText;
        [SerializeField]
        private Localize _subtitleLocalizeComponent;

        [SerializeField]
        private bool _doSequenceOnStart;

        [SerializeField]
        private bool _loadNextLevelAfterSequence;

        [SerializeField]
        private bool _loop;

        [SerializeField]
        private string _nextLevelToLoad;

        private VideoPlayer _videoPlayer;
        private VideoSource _videoSource;
        private Coroutine _sequenceRoutine;

        private bool _videoPrepared = false;
        private bool _videoError = false;
        private bool _videoDone = false;

        private int _currentVideoIndex;
        /// <summary>
        /// This is the position within the current clip's Subtitles list. It only moves forward,
        /// once an entry's EndFrame has passed.
        /// </summary>
        private int _currentSubtitleIndex;
        private bool _subtitleOn;

        /// <summary>
        /// Holds the handle returned when the clip's audio event is posted, or 0 if the clip has no
        /// audio. It is passed to Stop after each clip.
        /// </summary>
        private uint _audioHandle;
        /// <summary>
        /// When true, the wait for the current clip ends and the remaining clips are skipped, but
        /// the steps after the sequence still run.
        /// </summary>
        private bool _cancelVideo;

        private VideoClipDefinition GetCurrentVideo()
        {
            // Returns null once the index has moved past the last clip.
            if (_currentVideoIndex >= _videosToShowWithSubtitles.Count)
            {
                return null;
            }

            return _videosToShowWithSubtitles[_currentVideoIndex];
        }

        private SubtitleEntry GetCurrentSubtitle()
        {
            var vid = GetCurrentVideo();
            if (vid == null)
            {
                return null;
            }

            // Past the clip's last subtitle this returns null, so OnFrameReady ignores the rest of
            // the clip's frames.
            if (_currentSubtitleIndex >= vid.Subtitles.Count)
            {
                return null;
            }

            return vid.Subtitles[_currentSubtitleIndex];
        }

        private IEnumerator DoVideoSequence()
        {
            // The handlers below only set fields. The loop further down reads those fields each
            // frame, so callbacks never drive the sequence directly.
            _videoPlayer = GetComponent<VideoPlayer>();
            _videoPlayer.playOnAwake = true;
            _videoPlayer.errorReceived += OnVideoError;
            _videoPlayer.prepareCompleted += OnVideoPrepared;
            _videoPlayer.frameReady += OnFrameReady;
            _videoPlayer.loopPointReached += OnLoopPointReached;

            _currentVideoIndex = 0;
            _currentSubtitleIndex = 0;

            ClearSubtitle();
            if (_videoPlayer != null)
            {
                while (_currentVideoIndex < _videosToShowWithSubtitles.Count)
                {
                    // Save a bit of performance by only listening to frame ready callbacks if we have subtitles.
                    _videoPlayer.sendFrameReadyEvents = false;
                    var clipdef = GetCurrentVideo();
                    // Every clip definition needs a non-null Subtitles list, since Count is read
                    // here without a check.
                    if (clipdef.Subtitles.Count > 0)
                    {
                        _videoPlayer.sendFrameReadyEvents = true;
                    }

                    _videoPlayer.source = VideoSource.VideoClip;
                    _videoPlayer.clip = clipdef.VideoToShow;
                    // The flags are reset before Prepare so values left from the previous clip
                    // don't end this clip's waits early.
                    _videoPrepared = false;
                    _videoError = false;
                    _videoDone = false;
                    _audioHandle = 0;

                    _videoPlayer.Prepare();

                    // Waits until prepareCompleted or errorReceived fires for this clip.
                    while (_videoPrepared == false && _videoError == false)
                    {
                        yield return null;
                    }

                    // A clip that failed to prepare is not played. It is still stopped and the
                    // index still moves on, so the sequence continues with the next clip.
                    if (_videoPlayer.isPrepared)
                    {
                        _videoPlayer.Play();

                        if (!string.IsNullOrEmpty(clipdef.AudioFileToPlay))
                        {
                            _audioHandle = MelbetixAudio.PostEvent(clipdef.AudioFileToPlay);
                        }

                        // loopPointReached sets _videoDone when the clip reaches its end, which
                        // ends this wait.
                        while (_cancelVideo == false && _videoError == false && _videoDone == false)
                        {
                            yield return null;
                        }
                    }

                    // This also runs with handle 0 when the clip posted no audio.
                    MelbetixAudio.Stop(_audioHandle);
                    _videoPlayer.Stop();

                    _currentVideoIndex++;
                    // The subtitle index restarts for each clip because subtitle frames count from
                    // the start of their own clip.
                    _currentSubtitleIndex = 0;
                    ClearSubtitle();

                    if (_cancelVideo)
                    {
                        break;
                    }
                }

                // Runs after the last clip or after a cancel. Unlocking the achievement and
                // setting the flag need the record manager and its blackboard to exist.
                if (_loadNextLevelAfterSequence)
                {
                    if(SuperLuckyRecordManager.Instance != null && SuperLuckyRecordManager.Instance.GlobalBlackboard != null)
                    {
                        IAchievementHandler achievementHandler = TypeRegistry.Resolve<IAchievementHandler>();
                        if(achievementHandler != null)
                        {
                            string prologueId = AchievementTable.AchievementIdToString(AchievementTable.Achievements.ACH_PROLOGUE);
                            achievementHandler.UnlockAchievement(prologueId);
                        }

                        // Mark that the intro cinematic has been viewed. This will open up the story to default.
                        SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool("Intro_Finished", true, this);
                    }

                    // The scene loads only if a name is set and GameHook exists. Otherwise the
                    // sequence just ends.
                    if (!string.IsNullOrEmpty(_nextLevelToLoad) && GameHook.Instance != null)
                    {
                        GameHook.Instance.LoadScene(_nextLevelToLoad, GameHook.LoadType.Start);
                    }
                }
            }
        }

        private void ClearSubtitle()
        {
            if (_subtitleText != null)
            {
                _subtitleText.SetText(string.Empty);
            }

            _subtitleOn = false;
        }

        private void SetSubtitle(string subtitle)
        {
            // The subtitle is set as a localization term through the Localize component, while
            // ClearSubtitle writes the text directly.
            _subtitleLocalizeComponent.SetTerm(subtitle, null);
            _subtitleOn = true;
        }

        public void OnFrameReady(VideoPlayer source, long frameIdx)
        {
            var subtitle = GetCurrentSubtitle();
            if (subtitle == null)
            {
                return;
            }

            // Each call makes at most one change. For an entry spanning frames 30 to 90, nothing
            // shows before frame 30, the text appears at frame 30, and at frame 90 it clears. The
            // next entry is then checked from the following frame.
            if (!_subtitleOn)
            {
                if (frameIdx >= subtitle.StartFrame)
                {
                    SetSubtitle(subtitle.StringToDisplay);
                }
            }
            else
            {
                if (frameIdx >= subtitle.EndFrame)
                {
                    ClearSubtitle();
                    _currentSubtitleIndex++;
                }
            }
        }

        private void OnLoopPointReached(VideoPlayer source)
        {
            _videoDone = true;
        }

        private void OnVideoPrepared(VideoPlayer source)
        {
            _videoPrepared = true;
        }

        private void OnVideoError(VideoPlayer source, string message)
        {
            DebugMelbetix.LogError("Failed to prepare video with error: " + message);
            _videoError = true;
        }

        void Start()
        {
            // With an empty clip list no coroutine starts, so no scene is loaded from here.
            if (_doSequenceOnStart && _videosToShowWithSubtitles.Count > 0)
            {
                _sequenceRoutine = StartCoroutine(DoVideoSequence());
            }

            // This logic will kick off the splash sequence.
            Game.EnsureSetup();
        }

        void Update()
        {
        }
    }
}
