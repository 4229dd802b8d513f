/*
 * Plays an ordered list of video clips through Unity's VideoPlayer, each with an optional audio
 * event, as a coroutine. Awake stores the component as the static intro or outro instance
 * according to its type, and Start keeps it alive across scene loads. The static Play uses that
 * instance or falls back to the Bink player, and the instance Play starts DoVideoSequence. For
 * each clip the coroutine waits for preparation, then waits for the end, an error or cancellation,
 * and flags set by the VideoPlayer event handlers drive both waits. Afterwards it restores the
 * player, or records intro completion and loads the next level.
 */
using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky.Achievements;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Records;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Bink;
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;
using UnityEngine;
using UnityEngine.Video;

namespace Melbetix.SuperLucky.Ui
{
    public class CinematicVideo : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake by whichever intro-typed instance wakes last; Undefined instances register
        /// under neither property.
        /// </summary>
        public static CinematicVideo IntroInstance
        {
            get;
            private set;
        }

        public static CinematicVideo OutroInstance
        {
            get;
            private set;
        }

        [System.Serializable]
        public class VideoClipDefinition
        {
            public VideoClip VideoToShow;
            public string AudioFileToPlay;
        }

        [SerializeField]
        private CinematicVideoType _videoType;

        [SerializeField]
        private List<VideoClipDefinition> _videosToShowWithSubtitles = new List<VideoClipDefinition>();

        [SerializeField]
        private bool _disablePlayer;

        [SerializeField]
        private bool _loadNextLevelAfterSequence;

        [SerializeField]
        private string _nextLevelToLoad;

        private VideoPlayer _videoPlayer;
        private VideoSource _videoSource;

        private bool _videoPrepared;
        private bool _videoError;
        private bool _videoDone;

        private int _currentVideoIndex;

        private uint _audioHandle;

        public bool IsPlaying { get; private set; }

        /// <summary>
        /// True while either registered instance is running its sequence.
        /// </summary>
        public static bool AnyInstanceIsPlaying
        {
            get
            {
                if (IntroInstance != null && IntroInstance.IsPlaying)
                    return true;

                if (OutroInstance != null && OutroInstance.IsPlaying)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Returns null once the index has moved past the end of the list.
        /// </summary>
        private VideoClipDefinition GetCurrentVideo()
        {
            if (_currentVideoIndex >= _videosToShowWithSubtitles.Count)
                return null;

            return _videosToShowWithSubtitles[_currentVideoIndex];
        }

        private void Awake()
        {
            switch (_videoType)
            {
                case CinematicVideoType.Intro:
                    IntroInstance = this;
                    break;

                case CinematicVideoType.Outro:
                    OutroInstance = this;
                    break;
            }
        }

        private void Start()
        {
            if (_videoType != CinematicVideoType.Undefined)
            {
                // For a child object, the immediate parent is passed, since Unity's
                // DontDestroyOnLoad applies to root objects; Undefined videos are not kept across
                // loads.
                GameObject objectToKeepAlive = gameObject;
                if (gameObject.transform.parent != null)
                {
                    objectToKeepAlive = gameObject.transform.parent.gameObject;
                }
                DontDestroyOnLoad(objectToKeepAlive);
            }
        }

        private void Update()
        {
        }

        /// <summary>
        /// Undefined leaves the instance null and goes to the Bink path, as does an intro or outro
        /// with no registered instance; any other enum value throws.
        /// </summary>
        public static void Play(CinematicVideoType videoType)
        {
            CinematicVideo cinematicVideo = null;
            switch (videoType)
            {
                case CinematicVideoType.Undefined:
                    break;

                case CinematicVideoType.Intro:
                    cinematicVideo = IntroInstance;
                    break;

                case CinematicVideoType.Outro:
                    cinematicVideo = OutroInstance;
                    break;

                default:
                    throw new System.NotImplementedException(videoType.ToString());
            }

            if (cinematicVideo != null)
            {
                cinematicVideo.Play();
            }
            else
            {
                BinkUnityCinematic.Play(videoType);
            }
        }

        public void Play()
        {
            // A second Play during a sequence is ignored; IsPlaying is cleared only when the
            // coroutine finishes.
            if (IsPlaying)
                return;

            IsPlaying = true;

            StartCoroutine(DoVideoSequence());
        }

        /// <summary>
        /// When true, the playback wait ends, the current clip is stopped and the remaining clips
        /// are skipped; it is cleared once the sequence ends.
        /// </summary>
        private bool _cancelVideo;

        private IEnumerator DoVideoSequence()
        {
            MelbetixAudio.PostEvent("Level_Transition");
            if (_videoType == CinematicVideoType.Intro)
            {
                MelbetixAudio.PostEvent("Level_Transition_Fade_In");
            }

            _videoPlayer = GetComponent<VideoPlayer>();

            _videoPlayer.targetCamera = UnityEngine.Camera.main;
            _videoPlayer.playOnAwake = true;
            // These handlers set the prepared, error and done flags that the waits below poll each
            // frame.
            _videoPlayer.errorReceived += OnVideoError;
            _videoPlayer.prepareCompleted += OnVideoPrepared;
            _videoPlayer.frameReady += OnFrameReady;
            _videoPlayer.loopPointReached += OnLoopPointReached;

            // The locks, hidden model and disabled HUD taken here are undone after the loop, but
            // only when no level load follows.
            if (_disablePlayer)
            {
                PlayerController.Instance.AddPositionLock(this);
                PlayerController.Instance.AddInputLock(this);
                PlayerController.Instance.VisualController.Hide();
                FlatscreenHUDCamera.Instance.DisableHUDCamera();
            }

            _currentVideoIndex = 0;
            if (_videoPlayer != null)
            {
                while (_currentVideoIndex < _videosToShowWithSubtitles.Count)
                {
                    _videoPlayer.sendFrameReadyEvents = false;
                    VideoClipDefinition clipdef = GetCurrentVideo();
                    _videoPlayer.source = VideoSource.VideoClip;
                    _videoPlayer.clip = clipdef.VideoToShow;

                    // All three flags are reset for each clip. If the clip is already prepared,
                    // Prepare and the wait are skipped; otherwise the wait ends when
                    // prepareCompleted or errorReceived sets a flag.
                    _videoPrepared = _videoPlayer.isPrepared;
                    _videoError = false;
                    _videoDone = false;
                    _audioHandle = 0;

                    if (!_videoPrepared)
                    {
                        _videoPlayer.Prepare();
                    }

                    while (!_videoPrepared && !_videoError)
                    {
                        yield return null;
                    }

                    // After an error the clip is not prepared, so playback is skipped, but the
                    // clip still counts: the index advances and the next clip is tried.
                    if (_videoPlayer.isPrepared)
                    {
                        _videoPlayer.time = 0;
                        _videoPlayer.Play();
                        if (!string.IsNullOrEmpty(clipdef.AudioFileToPlay))
                        {
                            _audioHandle = MelbetixAudio.PostEvent(clipdef.AudioFileToPlay);
                            // A zero handle means the event failed to post; it is logged and the
                            // video plays without audio.
                            if (_audioHandle == 0)
                            {
                                DebugMelbetix.LogErrorFormat("Failed to PostEvent({0}) in {1} ({2})", clipdef.AudioFileToPlay, clipdef.VideoToShow.name, clipdef.VideoToShow.originalPath);
                            }
                        }

                        // Waits until loopPointReached marks the clip finished, an error occurs,
                        // or the sequence is cancelled.
                        while (!_cancelVideo && !_videoError && !_videoDone)
                        {
                            yield return null;
                        }
                    }

                    // Stopping runs whether the clip finished, failed or was cancelled; the handle
                    // stays zero when no audio was posted.
                    MelbetixAudio.Stop(_audioHandle);
                    _videoPlayer.Stop();
                    _currentVideoIndex++;
                    if (_cancelVideo)
                    {
                        break;
                    }
                }

                IsPlaying = false;
                _cancelVideo = false;

                // When a level load follows, the locks and hidden visuals are left in place.
                if (_disablePlayer && !_loadNextLevelAfterSequence)
                {
                    PlayerController.Instance.RemovePositionLock(this);
                    PlayerController.Instance.RemoveInputLock(this);
                    PlayerController.Instance.VisualController.Show();
                    FlatscreenHUDCamera.Instance.EnableHUDCamera();
                }

                if (_loadNextLevelAfterSequence)
                {
                    // Intro completion is recorded only if the record manager and its global
                    // blackboard exist, and the achievement is unlocked only if a handler is
                    // registered.
                    if (SuperLuckyRecordManager.Instance != null && SuperLuckyRecordManager.Instance.GlobalBlackboard != null)
                    {
                        if (_videoType == CinematicVideoType.Intro)
                        {
                            var handler = TypeRegistry.Resolve<IAchievementHandler>();

                            if (handler != null)
                            {
                                string prologueStringId = AchievementTable.AchievementIdToString(AchievementTable.Achievements.ACH_PROLOGUE);
                                handler.UnlockAchievement(prologueStringId);
                            }

                            SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool("Intro_Finished", true, this);
                        }
                    }

                    // A load needs both a non-empty level name and a GameHook instance; otherwise
                    // the sequence just ends.
                    if (!string.IsNullOrEmpty(_nextLevelToLoad) && GameHook.Instance != null)
                    {
                        GameHook.Instance.LoadScene(_nextLevelToLoad, GameHook.LoadType.Start);
                    }
                }
            }
        }

        private void OnFrameReady(VideoPlayer source, long frameIdx)
        {
        }

        /// <summary>
        /// Marks the current clip finished and ends the playback wait.
        /// </summary>
        private void OnLoopPointReached(VideoPlayer source)
        {
            _videoDone = true;
        }

        private void OnVideoPrepared(VideoPlayer source)
        {
            _videoPrepared = true;
        }

        /// <summary>
        /// The error flag ends both the preparation wait and the playback wait.
        /// </summary>
        private void OnVideoError(VideoPlayer source, string message)
        {
            DebugMelbetix.LogError("Failed to prepare video with error: " + message);
            _videoError = true;
        }
    }
}
