/*
 * Plays a looping main Bink clip into a temporary 1280x720 render texture that is bound to a
 * screen material, and lets callers swap in interruption clips found by a case-insensitive
 * filename substring. When the component is enabled, every clip in the serialized list is opened
 * and paused. Each frame, Update refreshes every clip's info, picks the clip for the current play
 * state and schedules it into the texture; when an interruption clip reports finished, it is
 * rewound and the main clip resumes. All state changes go through SetPlayState, which pauses or
 * resumes the main clip and keeps BinkUnity's shared render-to-texture user count in step: one
 * increment when leaving None and one decrement when entering None.
 */
using BinkPlugin;
using Melbetix.Unity.Debug;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Melbetix.Unity.Bink
{
    /// <summary>
    /// Requires _screenMaterial to be assigned, because OnEnable writes to it without a null check.
    /// </summary>
    public class BinkTriggerable : MonoBehaviour
    {
        /// PlayState legal transitions:
        /// Enabled:  None        => PlayingMainVideo
        /// Interrupt:PlayingMain => PlayingInterrupt
        /// Exit:     InterruptOrMain  => None
        /// ForceOut: AnyPlayingVid => PlayingMain
        private enum PlayState
        {
            None,
            PlayingMainVideo,
            PlayingInterruptionVideo
        }

        /// <summary>
        /// Wraps one Bink handle plus a cached Info snapshot, and a zero handle means closed.
        /// _softPaused records pauses made through Pause/Resume, so repeated calls issue one plugin
        /// call and IsPlaying/IsFinished can treat a paused clip as not running.
        /// </summary>
        [Serializable]
        public class VideoClipDefinition
        {
            public bool IsOpen { get { return _binkHandle != IntPtr.Zero; } }
            /// <summary>
            /// Reads the cached snapshot, so the result is only as fresh as the last UpdateInfo.
            /// </summary>
            public bool IsPlaying { get { return (IsOpen && _binkInfo.PlaybackState == 0 && !_softPaused); } }
            public bool IsPaused { get { return (IsOpen && _softPaused); } }
            /// <summary>
            /// Cached FrameNum plus one; for example, a cached FrameNum of 41 gives 42. Returns 0
            /// when closed.
            /// </summary>
            public uint CurrentFrameAfterScheduleToTexture { get { if (!IsOpen) return 0; else return _binkInfo.FrameNum + 1; } }
            /// <summary>
            /// A closed clip counts as finished. Otherwise this is true only when the clip is not
            /// soft-paused, the cached PlaybackState equals 3 and LoopsRemaining is nonzero.
            /// </summary>
            public bool IsFinished
            {
                get
                {
                    if (!IsOpen)
                        return true;

                    // ignore if soft paused
                    if (_softPaused)
                    {
                        return false;
                    }

                    if (_binkInfo.PlaybackState != 3)  
                        return false;

                    if (_binkInfo.LoopsRemaining == 0)
                        return false;

                    return true;
                }
            }

            public string VideoToShow;

            private IntPtr _binkHandle;
            /// <summary>
            /// Refreshed by UpdateInfo and replaced with a fresh Info on close, so values from a
            /// closed clip do not carry over.
            /// </summary>
            private BinkPlugin.Bink.Info _binkInfo = new BinkPlugin.Bink.Info();
            private bool _softPaused;

            /// <summary>
            /// Does nothing when the clip is closed or already soft-paused. The info is refreshed
            /// before the flag is set.
            /// </summary>
            public void Pause()
            {
                if (!IsOpen)
                    return;

                if (_softPaused)
                    return;

                BinkPlugin.Bink.Pause(_binkHandle, -1);
                UpdateInfo();
                _softPaused = true;
            }

            /// <summary>
            /// The mirror of Pause: it acts only when the clip is open and soft-paused.
            /// </summary>
            public void Resume()
            {
                if (!IsOpen)
                    return;

                if (!_softPaused)
                    return;

                BinkPlugin.Bink.Pause(_binkHandle, 0);
                UpdateInfo();
                _softPaused = false;
            }

            /// <summary>
            /// Resolves VideoToShow under StreamingAssets and opens it with no sound tracks, the
            /// owner's buffering mode and file offset 0. An empty name or an already open clip
            /// returns false without logging; a missing file or a plugin failure logs and returns
            /// false. On failure the handle stays zero, so IsOpen stays false.
            /// </summary>
            public bool Open(BinkTriggerable owner)
            {
                if (string.IsNullOrEmpty(VideoToShow))
                {
                    return false;
                }

                if (IsOpen)
                {
                    return false;
                }

                string movieFilePath = Path.Combine(Application.streamingAssetsPath, VideoToShow);

                if (!File.Exists(movieFilePath))
                {
                    DebugMelbetix.LogError(movieFilePath + " does not exist", owner);
                    return false;
                }
                BinkPlugin.Bink.SoundTrackTypes enableSoundTracks = BinkPlugin.Bink.SoundTrackTypes.SndNone;
                int soundTrackOffset = 0;
                ulong fileOffset = 0;

                _binkHandle = BinkPlugin.Bink.Open(movieFilePath, enableSoundTracks, soundTrackOffset, owner._ioBuffering, fileOffset);

                if (_binkHandle == IntPtr.Zero)
                {
                    string error = BinkPlugin.Bink.GetError();
                    DebugMelbetix.LogError(movieFilePath + " failed to open: " + error, owner);
                    return false;
                }

                // Fills the snapshot right away so the state properties read real values before
                // the first Update.
                UpdateInfo();
                return true;
            }

            public void StopAndClose()
            {
                if (!IsOpen)
                    return;

                if (_binkHandle != IntPtr.Zero)
                    BinkPlugin.Bink.Close(_binkHandle);

                _binkHandle = IntPtr.Zero;
                _binkInfo = new BinkPlugin.Bink.Info();
            }

            /// <summary>
            /// Seeks to the start and refreshes info, leaving the soft-pause flag unchanged.
            /// </summary>
            public void Restart()
            {
                if (!IsOpen)
                    return;

                BinkPlugin.Bink.Goto(_binkHandle, 0, 1);
                UpdateInfo();
            }

            /// <summary>
            /// Restart runs before Pause so the clip ends up paused at its first frame. With
            /// resetLoopingStateToOnce the loop count returns to 1, which undoes a SetInfiniteLoop
            /// made for PlayInterruptVideoUntilNextSignal.
            /// </summary>
            public void RestartAndPause(bool resetLoopingStateToOnce = false)
            {
                Restart();
                Pause();

                if (resetLoopingStateToOnce)
                    SetLoopCount(1);
            }

            /// <summary>
            /// Called on every clip once per frame from Update and after each plugin call that
            /// changes playback.
            /// </summary>
            public void UpdateInfo()
            {
                BinkPlugin.Bink.GetInfo(_binkHandle, ref _binkInfo);
            }
            
            /// <summary>
            /// Returns false for a closed or soft-paused clip, so paused clips never draw.
            /// Otherwise it passes the caller's rectangle, buffer type 0 and the owner's render
            /// texture depth pointer and size, and returns whether the plugin gave a nonzero
            /// status.
            /// </summary>
            public bool ScheduleToTexture(BinkTriggerable owner, Vector2 upperLeft, Vector2 lowerRight)
            {
                if (!IsOpen)
                {
                    return false;
                }

                if (IsPaused)
                    return false;

                int bufferType = 0;
                IntPtr depthBufferRef = owner._renderTexture.GetNativeDepthBufferPtr();
                int status = BinkPlugin.Bink.ScheduleToTexture(_binkHandle, upperLeft.x, upperLeft.y, lowerRight.x, lowerRight.y, bufferType, depthBufferRef, (uint)owner._renderTexture.width, (uint)owner._renderTexture.height);
                return (status != 0);
            }

            /// <summary>
            /// A count of 0 is routed to SetInfiniteLoop, which itself passes 0 to Loop; any other
            /// count goes straight to the plugin.
            /// </summary>
            public void SetLoopCount(uint numLoops)
            {
                if (!IsOpen)
                    return;

                if (numLoops == 0)
                {
                    SetInfiniteLoop();
                    return;
                }

                BinkPlugin.Bink.Loop(_binkHandle, numLoops);
                UpdateInfo();
            }

            public void SetInfiniteLoop()
            {
                if (!IsOpen)
                    return;

                BinkPlugin.Bink.Loop(_binkHandle, 0);
                UpdateInfo();
            }
        }

        /// <summary>
        /// Acquired in OnEnable and released in OnDisable. While it is null, Update does nothing.
        /// </summary>
        private RenderTexture _renderTexture = null;
        private PlayState _playState = PlayState.None;

        /// <summary>
        /// Taken from _videos at _mainVideoIndex the first time OpenBinks runs. When it stays null,
        /// the main state just shows the cleared texture.
        /// </summary>
        private VideoClipDefinition _mainVideo = null;
        /// <summary>
        /// Non-null only while an interruption is active. SwitchToInterruptionVideo refuses a
        /// second interruption unless asked to usurp this one.
        /// </summary>
        private VideoClipDefinition _interruptionVideo = null;

        [SerializeField] private Material _screenMaterial = null;
        [SerializeField] private bool _setRenderTextureToWrap = false;
        [SerializeField] private bool _ignoreEmissive = false;

        [SerializeField] private List<VideoClipDefinition> _videos = new List<VideoClipDefinition>();
        /// <summary>
        /// -1 means no main clip; Awake replaces any out-of-range value with -1 so OpenBinks never
        /// indexes past the list.
        /// </summary>
        [SerializeField] private int _mainVideoIndex = -1;

        // default == Color.white;
        [SerializeField] private Color _clearRenderTextureColor = Color.white;

        /// <summary>
        /// Not serialized, so every clip opens with this buffering mode.
        /// </summary>
        private BinkPlugin.Bink.BufferingTypes _ioBuffering = BinkPlugin.Bink.BufferingTypes.StreamUntilResident;

        private void Awake()
        {
            if (_mainVideoIndex < 0 || _mainVideoIndex >= _videos.Count)
            {
                _mainVideoIndex = -1; // none

            }
        }

        /// <summary>
        /// The texture is acquired before the material is bound and the clips are opened, so both
        /// have a target. SetPlayState then resumes the main clip and registers this component as a
        /// render-to-texture user.
        /// </summary>
        private void OnEnable()
        {
            _renderTexture = RenderTexture.GetTemporary(1280, 720);

            if (_renderTexture != null &&
                !_renderTexture.IsCreated())
            {
                _renderTexture.Create();
            }

            _screenMaterial.mainTexture = _renderTexture;

            // NOTE: we need to either set this before the material initializes, or we have to do something
            // with objects that already have the material deflecting it through _screenMaterial.EnableKeyword(...)
            if (!_ignoreEmissive)
                _screenMaterial.SetTexture("_EmissiveTex", _renderTexture);

            // Clips are closed only in OnDestroy, so on a later enable Open returns false for each
            // clip and the pause and loop steps are skipped.
            OpenBinks();

            SetPlayState(PlayState.PlayingMainVideo);


            if (_setRenderTextureToWrap)
                _renderTexture.wrapMode = TextureWrapMode.Repeat;
        }

        /// <summary>
        /// Entering None pauses the main clip, clears the texture, rewinds any interruption and
        /// drops the user count, all before the texture is released. Clips stay open.
        /// </summary>
        private void OnDisable()
        {
            SetPlayState(PlayState.None);

            if (_renderTexture != null)
            {
                RenderTexture.ReleaseTemporary(_renderTexture);
                _renderTexture = null;
            }
        }

        private void OnDestroy()
        {
            StopBinks();
        }

        /// <summary>
        /// Post-play handling runs only when scheduling succeeded, so a closed or paused clip never
        /// reaches the finish check.
        /// </summary>
        private void Update()
        {
            if (_renderTexture == null ||
                _videos.Count == 0)
            {
                return;
            }

            UpdateBinkInfos();

            var video = OnPrePlayUpdate();

            if (video == null)
                return;

            if (!OnPlayUpdate(video))
                return;

            OnPostPlayUpdate(video);
        }

        private void OpenBinks()
        {
            if (_mainVideo == null &&
                _mainVideoIndex >= 0)
            {
                _mainVideo = _videos[_mainVideoIndex];
            }

            for (int i = 0; i < _videos.Count; i++)
            {
                var video = _videos[i];

                if (!video.Open(this))
                    continue;

                // Every opened clip starts paused; only SetPlayState or SwitchToInterruptionVideo
                // resumes one.
                video.Pause();

                if(video == _mainVideo)
                {
                    _mainVideo.SetInfiniteLoop();
                }
            }

            // Starts BinkUnity's shared end-of-frame loop if it is not already running.
            BinkUnity.PrepareForNewBink();
        }

        private void StopBinks()
        {
            for (int i = 0; i < _videos.Count; i++)
            {
                var bink = _videos[i];
                bink.StopAndClose();
            }
        }

        private void UpdateBinkInfos()
        {
            // This puts this into {Opening -> Opened} which is prereq to schedule
            for (int i = 0; i < _videos.Count; i++)
            {
                var bink = _videos[i];
                bink.UpdateInfo();
            }
        }

        /// <summary>
        /// The single place _playState changes. Setting the current state again returns before any
        /// side effect, so a repeated call cannot double-count users.
        /// </summary>
        private void SetPlayState(PlayState newState)
        {
            PlayState currentState = _playState;

            if(currentState == newState)
            {
                return;
            }

            _playState = newState;

            switch (newState)
            {
                case PlayState.None:
                    PauseMainVideo(true);

                    if (_interruptionVideo != null)
                    {
                        _interruptionVideo.RestartAndPause(true);
                        _interruptionVideo = null;
                    }

                    BinkUnity.DecrementNumberOfRenderToTextureUsers();
                    break;

                case PlayState.PlayingMainVideo:
                    ResumeMainVideo();
                    break;

                case PlayState.PlayingInterruptionVideo:
                    PauseMainVideo(false);
                    break;
            }

            // Only a transition out of None adds a user. For example, None→Main is +1,
            // Main→Interrupt is 0, and Interrupt→None is −1 via the case above, which keeps the
            // shared count balanced.
            if (currentState == PlayState.None)
            {
                BinkUnity.IncrementNumberOfRenderToTextureUsers();
            }
        }

        /// <summary>
        /// With no main clip configured, the texture is cleared so the screen shows
        /// _clearRenderTextureColor rather than a stale frame.
        /// </summary>
        private void ResumeMainVideo()
        {
            if (_mainVideo == null)
            {
                ClearRenderTexture();
            }
            else
            {
                _mainVideo.Resume();
            }
        }

        private void PauseMainVideo(bool clearRenderTexture = false)
        {
            if (_mainVideo != null)
                _mainVideo.Pause();

            if (clearRenderTexture)
                ClearRenderTexture();
        }

        /// <summary>
        /// Saves and restores the active render target so the clear does not redirect other
        /// rendering.
        /// </summary>
        private void ClearRenderTexture()
        {
            if (_renderTexture == null)
                return;

            var currentRt = RenderTexture.active;

            RenderTexture.active = _renderTexture;

            GL.Clear(true, true, _clearRenderTextureColor);

            RenderTexture.active = currentRt;
        }

        /// <summary>
        /// Returns early if the main clip is already playing. The reference is cleared before the
        /// state change so a following PlayInterruptVideo is not refused.
        /// </summary>
        private void ResetInterruptionVideoThenContinueMainVideo(VideoClipDefinition video)
        {
            if (_playState == PlayState.PlayingMainVideo)
            {
                return;
            }

            if (video != null)
                video.RestartAndPause(true);

            _interruptionVideo = null;

            SetPlayState(PlayState.PlayingMainVideo);
        }

        /// <summary>
        /// Returns null in the None state, which makes Update skip scheduling.
        /// </summary>
        private VideoClipDefinition OnPrePlayUpdate()
        {
            VideoClipDefinition video = null;

            switch (_playState)
            {
                case PlayState.PlayingMainVideo:
                    video = _mainVideo;
                    break;

                case PlayState.PlayingInterruptionVideo:
                    video = _interruptionVideo;
                    break;
            }

            return video;
        }

        /// <summary>
        /// The corners 0,0 and 1,1 cover the whole texture.
        /// </summary>
        private bool OnPlayUpdate(VideoClipDefinition video)
        {
            // This readies for schedule
            var upperLeft = new Vector2(0.0f, 0.0f);
            var lowerRight = new Vector2(1.0f, 1.0f);

            return video.ScheduleToTexture(this, upperLeft, lowerRight);
        }

        /// <summary>
        /// Only an interruption clip is checked for finishing; the main clip loops without limit
        /// from OpenBinks.
        /// </summary>
        private void OnPostPlayUpdate(VideoClipDefinition video)
        {
            OnFrameReady(video, video.CurrentFrameAfterScheduleToTexture);

            switch (_playState)
            {
                case PlayState.PlayingInterruptionVideo:
                    if(video.IsFinished)
                        ResetInterruptionVideoThenContinueMainVideo(video);

                    break;
            }
        }

        private void OnFrameReady(VideoClipDefinition clip, uint frameIndex)
        {
        }

        /// <summary>
        /// Does nothing when disabled or already on the main clip.
        /// </summary>
        public void ForceFocusToMainVideo()
        {
            if (_playState == PlayState.None || _playState == PlayState.PlayingMainVideo)
                return;

            ResetInterruptionVideoThenContinueMainVideo(_interruptionVideo);
        }

        /// <summary>
        /// Does not usurp, so the request is ignored while another interruption is active.
        /// </summary>
        public void PlayInterruptVideo(string interruptVideoName)
        {
            SwitchToInterruptionVideo(interruptVideoName, false);
        }

        /// <summary>
        /// Replaces any active interruption and makes the new one loop without limit. It ends on
        /// ForceFocusToMainVideo or another switch, where RestartAndPause resets its count to 1.
        /// </summary>
        public void PlayInterruptVideoUntilNextSignal(string interruptVideoName)
        {
            if (!SwitchToInterruptionVideo(interruptVideoName, true))
                return;

            if(_interruptionVideo == null)
            {
                DebugMelbetix.LogError($"PlayInterruptVideoUntilNextSignal: didn't expect _interruptionVideo to be null when trying to play {interruptVideoName}", this);
                return;
            }

            _interruptionVideo.SetInfiniteLoop();
        }

        /// <summary>
        /// Picks the first open clip, in list order, whose VideoToShow contains nameSubstring
        /// ignoring case; for example, "intro" matches "Intro_Loop.bk2". The main clip is rejected,
        /// and a replaced interruption is rewound and paused with its loops reset to 1.
        /// SetPlayState pauses the main clip before the new clip resumes. Returns true only on this
        /// full path.
        /// </summary>
        public bool SwitchToInterruptionVideo(string nameSubstring, bool usurpCurrent=false)
        {
            if(string.IsNullOrEmpty(nameSubstring))
                return false;

            if(_interruptionVideo != null && !usurpCurrent)
                return false;

            VideoClipDefinition interruptVideo = null;

            for(int i = 0; i < _videos.Count; i++)
            {
                var videoDef = _videos[i];

                // Open clips always have a non-empty VideoToShow because Open requires one, so
                // IndexOf never sees null.
                if (!videoDef.IsOpen)
                    continue;
                
                if(videoDef.VideoToShow.IndexOf(nameSubstring, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    interruptVideo = videoDef;
                    break;
                }
            }

            if(interruptVideo == null)
            {
                DebugMelbetix.LogError($"Failed to find interruption {nameSubstring}", this);
                return false;
            }

            if(interruptVideo == _mainVideo)
            {
                DebugMelbetix.LogError($"Tried to play main video as an interruption {nameSubstring}: {interruptVideo.VideoToShow}", this);
                return false;
            }

            if(_interruptionVideo != null)
                _interruptionVideo.RestartAndPause(true);

            _interruptionVideo = interruptVideo;

            SetPlayState(PlayState.PlayingInterruptionVideo);
            
            _interruptionVideo.Resume();

            return true;
        }

    }
}
