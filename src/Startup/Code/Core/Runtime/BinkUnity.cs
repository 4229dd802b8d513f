/*
 * Plays a serialized list of Bink clips full screen, one after another, through a static movie
 * render texture. It can post an audio event per clip and load the next level once the list ends.
 * Start plays index 0; each Update reads the plugin info, moves to the next clip when the playback
 * state is 3, and otherwise computes a normalized placement rectangle from the draw style and
 * schedules the frame. The static members are shared with BinkTriggerable: PrepareForNewBink
 * starts one endless end-of-frame coroutine that flushes plugin work, issues the draw event and
 * blits the movie texture whenever a user is counted or the texture exists.
 */
using BinkPlugin;
using Melbetix.SuperLucky.Global;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Debug;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Melbetix.Unity.Bink
{
    public class BinkUnity : MonoBehaviour
    {
        [Serializable]
        public class SubtitleEntry
        {
            public int StartFrame;
            public int EndFrame;
            public string StringToDisplay;
        }

        /// <summary>
        /// RestrictToSpecialSku clips are skipped unless the game configuration reports a
        /// restricted SKU, and MuteAudio opens the clip with no sound tracks. A non-empty
        /// WiseAudioTrack is posted as an audio event when the clip opens and stopped in StopBink.
        /// </summary>
        [Serializable]
        public class VideoClipDefinition
        {
            public string VideoToShow;
            public bool RestrictToSpecialSku;
            public bool MuteAudio;
            public string WiseAudioTrack = null;
            public List<SubtitleEntry> Subtitles;

            public bool HasSubtitles
            {
                get { return Subtitles != null && Subtitles.Count > 0; }
            }
        }

        /// <summary>
        /// Event ids sent through GL.IssuePluginEvent to the plugin's render-thread callback. Only
        /// ProcessCloses and ProcessAndDrawNoWait are issued here.
        /// </summary>
        public enum UnityPluginCommands
        {
            ProcessOnly = 0x18888880,
            ProcessOnlyNoWait = 0x18888881,
            ProcessCloses = 0x18888882,
            ProcessAndDraw = 0x18888883,
            ProcessAndDrawNoWait = 0x18888884,
            DrawOnly = 0x18888885,
            DrawToTexturesOnly = 0x18888886,

            DrawOverlaysOnly = 0x18888887
        }

        [SerializeField] private List<VideoClipDefinition> _videosToShowWithSubtitles = new List<VideoClipDefinition>();

        /// <summary>
        /// Passed to Loop for every clip in the list.
        /// </summary>
        [SerializeField] private int _loopCount = 1;

        [SerializeField] private BinkPlugin.Bink.SoundTrackTypes _soundOutput = BinkPlugin.Bink.SoundTrackTypes.SndSimple;
        [SerializeField] private DrawStyles drawStyle;
        /// <summary>
        /// Passed in the same argument slot where BinkTriggerable passes its bufferType of 0.
        /// </summary>
        [SerializeField] private int _layerDepth;
        [SerializeField] private BinkPlugin.Bink.BufferingTypes ioBuffering;
        [SerializeField] private int _soundTrackOffset;
        [SerializeField] private bool _loadNextLevelAfterSequence;

        // Default clear color when the image is recycled.
        [SerializeField] private Color _initialClearColor = Color.white;

        // Number of seconds before video sequence is skipped because GetMovieTexture() keeps returning null.
        public const float getMovieTextureFailedTimeoutInSeconds = 5f;

        /// <summary>
        /// Zero means nothing is playing; IsPlaying tests only this.
        /// </summary>
        private IntPtr _binkHandle = IntPtr.Zero;
        private BinkPlugin.Bink.Info _binkInfo = new BinkPlugin.Bink.Info();
        private uint _audioHandle = 0;
        private int _currentVideoIndex = 0;

        private Vector2 _scale = new Vector2(0.0f, 0.0f);
        private Vector2 _offset = new Vector2(0.0f, 0.0f);

        private float _binkClipWidth = 0;
        private float _binkClipHeight = 0;

        /// <summary>
        /// -1 means no current streak of GetMovieTexture failures; otherwise it holds the real time
        /// of the first failure.
        /// </summary>
        private float _firstTimeGetMovieTextureFailed = -1f;

        /// <summary>
        /// Once set, PlayCurrentVideo skips every remaining clip that is not RestrictToSpecialSku.
        /// Only Start resets it.
        /// </summary>
        private bool _cancelVideo = false;
        /// <summary>
        /// Static and so shared by all instances and by BinkTriggerable's end-of-frame drawing.
        /// </summary>
        private static RenderTexture _movieTexture = null;
        /// <summary>
        /// Never set back to null, so PrepareForNewBink starts the coroutine at most once.
        /// </summary>
        private static Coroutine _activeCoroutine = null;

        /// <summary>
        /// Lazily acquires a display-sized ARGB32 texture with a 24-bit depth buffer, and that size
        /// is kept until FreeRenderTexture. The texture is recreated if it has been lost, and null
        /// is returned only when Create fails. When a colour is given, the texture is cleared and
        /// the active target is restored.
        /// </summary>
        public static RenderTexture GetMovieTexture(Color? _clearColor = null)
        {
            if (_movieTexture == null)
            {
                _movieTexture = RenderTexture.GetTemporary(Display.main.renderingWidth, Display.main.renderingHeight, 24, RenderTextureFormat.ARGB32);
            }

            if (!_movieTexture.IsCreated())
            {
                bool created = _movieTexture.Create();
                if (created == false)
                {
                    DebugMelbetix.LogError("_movieTexture.Create failed");
                    return null;
                }
            }

            if (_clearColor != null)
            {
                RenderTexture oldRT = RenderTexture.active;
                RenderTexture.active = _movieTexture;
                GL.Clear(true, true, _clearColor.Value);
                RenderTexture.active = oldRT;
            }

            return _movieTexture;
        }

        public static void PrepareForNewBink()
        {
            if (_activeCoroutine == null)
                _activeCoroutine = StaticCoroutine.Do(EndOfFrame());
        }

        public static Vector2 get_viewport_size() { return new Vector2(Screen.width, Screen.height); }

        private void Start()
        {
            _currentVideoIndex = 0;
            _cancelVideo = false;
            PlayCurrentVideo();
        }

        private bool IsPlaying()
        {
            return (_binkHandle != IntPtr.Zero);
        }

        /// <summary>
        /// Nothing happens until PlayBink has produced a handle.
        /// </summary>
        private void Update()
        {
            if (!IsPlaying())
                return;

            BinkPlugin.Bink.GetInfo(_binkHandle, ref _binkInfo);

            // The clip is closed and the next one started before scheduling, so no frame is drawn
            // from the finished handle.
            if (_binkInfo.PlaybackState == 3)
            {
                StopBink();
                PlayNextFile();
                return;
            }

            // The defaults cover the full screen, which is what OverlayFillScreen uses.
            float oX = 0.0f, oY = 0.0f, w = 1.0f, h = 1.0f;

            var winSize = get_viewport_size();
            // Fits the clip inside the window while keeping its aspect ratio, and w and h end up
            // as the right and bottom edges. For example, a 1280x720 clip in a 1920x1200 window
            // gives w≈0.667 and h=0.6. Then h becomes 0.9, w becomes 1 and oY becomes 0.05, so the
            // rectangle is (0,0.05)-(1,0.95).
            if (drawStyle == DrawStyles.OverlayFillScreenWithAspectRatio)
            {
                w = _binkClipWidth / winSize.x;
                h = _binkClipHeight / winSize.y;

                if (w > h)
                {
                    h /= w;
                    w = 1.0f;
                }
                else
                {
                    w /= h;
                    h = 1.0f;
                }

                oX = (1.0f - w) / 2.0f;
                oY = (1.0f - h) / 2.0f;
                w += oX;
                h += oY;
            }
            else if (drawStyle == DrawStyles.OverlayOriginalMovieSize)
            {
                // Centres the clip at its native size. For example, a 1280x720 clip in a 1920x1080
                // window gives oX=oY≈0.167 and right/bottom edges ≈0.833.
                oX = (winSize.x - _binkClipWidth) / (2f * winSize.x);
                oY = (winSize.y - _binkClipHeight) / (2f * winSize.y);
                w = _binkClipWidth / winSize.x + oX;
                h = _binkClipHeight / winSize.y + oY;
            }

            // The shared texture is cleared with _initialClearColor every frame before the new
            // frame is scheduled.
            RenderTexture renderTexture = GetMovieTexture(_initialClearColor);
            if (renderTexture == null)
            {
                HandleNullMovieTextureOnUpdate();
            }
            else
            {
                // A successful fetch ends any failure streak.
                _firstTimeGetMovieTextureFailed = -1f;
                BinkPlugin.Bink.ScheduleToTexture(_binkHandle, oX, oY, w, h, _layerDepth, renderTexture.GetNativeTexturePtr(), (uint)renderTexture.width, (uint)renderTexture.height);
            }
        }

        /// <summary>
        /// Only the first call acts. The flag it sets then makes PlayCurrentVideo skip every
        /// non-restricted clip.
        /// </summary>
        private void CancelVideo()
        {
            if (!_cancelVideo)
            {
                _cancelVideo = true;
                StopBink();
                PlayNextFile();
            }
        }

        /// <summary>
        /// For example, if the first null is at t=10.0 and the texture is still null at t=15.0, the
        /// elapsed 5 seconds reaches the limit and the sequence is cancelled.
        /// </summary>
        private void HandleNullMovieTextureOnUpdate()
        {
            // Cancel video if GetMovieTexture() keeps returning null after getMovieTextureFailedTimeoutInSeconds seconds.
            if (_firstTimeGetMovieTextureFailed < 0)
            {
                _firstTimeGetMovieTextureFailed = UnityEngine.Time.realtimeSinceStartup;
            }
            else
            {
                float timeElapsed = Time.realtimeSinceStartup - _firstTimeGetMovieTextureFailed;
                if (timeElapsed >= getMovieTextureFailedTimeoutInSeconds)
                {
                    _firstTimeGetMovieTextureFailed = -1f;
                    CancelVideo();
                }
            }
        }

        /// <summary>
        /// StopBink also releases the static movie texture.
        /// </summary>
        private void OnDisable()
        {
            StopBink();
        }

        public static void HandleApplicationQuit()
        {
            GL.IssuePluginEvent(BinkPlugin.Bink.GetUnityEventFunc(), (int)UnityPluginCommands.ProcessCloses);
        }

        /// <summary>
        /// Begin playing the video clip specified by _currentVideoIndex. If _currentVideoIndex has passed all the
        /// clips needing to be shown, none will be played and OnVideosFinished() will be called instead.
        /// </summary>
        public void PlayCurrentVideo()
        {
            string videoFilename = null;
            // Skips restricted clips when the configuration is not restricted and, after a cancel,
            // skips every non-restricted clip. After a cancel in a restricted SKU, only restricted
            // clips can still play.
            while (_currentVideoIndex < _videosToShowWithSubtitles.Count)
            {
                if (_videosToShowWithSubtitles[_currentVideoIndex].RestrictToSpecialSku && !GameConfiguration.Instance.IsRestrictedSKU)
                {
                    _currentVideoIndex++;
                    continue;
                }

                if (_cancelVideo && !_videosToShowWithSubtitles[_currentVideoIndex].RestrictToSpecialSku)
                {
                    _currentVideoIndex++;
                    continue;
                }

                videoFilename = _videosToShowWithSubtitles[_currentVideoIndex].VideoToShow;
                // Returns after starting a clip; OnVideosFinished runs only once the index passes
                // the end of the list.
                PlayBink(_videosToShowWithSubtitles[_currentVideoIndex]);
                return;
            }

            OnVideosFinished();
        }

        /// <summary>
        /// Call when the current video has finished playing and execution should move onto the next one.
        /// </summary>
        public void PlayNextFile()
        {
            // PlayBink calls back here when a name is empty or a clip fails to open, so a run of
            // bad clips is stepped through within one call chain.
            _currentVideoIndex++;
            PlayCurrentVideo();
        }

        /// <summary>
        /// Called when this script has finished showing all videos defined in _videosToShowWithSubtitles.
        /// </summary>
        private void OnVideosFinished()
        {
            // Without _loadNextLevelAfterSequence the sequence simply stops on its last state.
            if (_loadNextLevelAfterSequence)
                StartCoroutine(LoadNextLevelRoutine());
        }

        /// <summary>
        /// Coroutine to load asset bundles and switch to the next level.
        /// Usually called at the end of an intro video of sorts.
        /// </summary>
        IEnumerator LoadNextLevelRoutine()
        {
            if (GameConfiguration.Instance == null)
                DebugMelbetix.LogError("GameConfiguration.Instance is null, won't be able to call LoadAssetsAsyncRoutine");

            // Assets finish loading before the level switch begins.
            yield return GameConfiguration.Instance.LoadAssetsAsyncRoutine();

            yield return Game.LoadNextLevelAsync();
        }

        /// <summary>
        /// Opens and starts to play the specified video clip, looping it _loopCount times.
        /// </summary>
        public void PlayBink(VideoClipDefinition videoClipDef)
        {
            // Reset the audio handle to indicate that we haven't started any audio with wise (yet)
            _audioHandle = 0;

            // An empty name starts the end-of-frame loop if needed and moves on without opening
            // anything.
            if (videoClipDef.VideoToShow.Length == 0)
            {
                PrepareForNewBink();
                PlayNextFile();
                return;
            }

            string movieFilePath;
            ulong fileOffset = 0;

            // On Android the plugin gets the application data path plus the clip's offset inside
            // it from GetFileOffset. Other platforms use a StreamingAssets path with offset 0.
            if (Application.platform == RuntimePlatform.Android)
            {
                movieFilePath = Application.dataPath;
                fileOffset = BinkPlugin.Bink.GetFileOffset(movieFilePath, videoClipDef.VideoToShow);
            }
            else
            {
                movieFilePath = Path.Combine(Application.streamingAssetsPath, videoClipDef.VideoToShow);
            }

            BinkPlugin.Bink.SoundTrackTypes enableSoundTracks = _soundOutput;
            if (videoClipDef.MuteAudio)
                enableSoundTracks = BinkPlugin.Bink.SoundTrackTypes.SndNone;

            _binkHandle = BinkPlugin.Bink.Open(movieFilePath, enableSoundTracks, _soundTrackOffset, ioBuffering, fileOffset);

            if (_binkHandle == IntPtr.Zero)
            {
                string error = BinkPlugin.Bink.GetError();
                UnityEngine.Debug.LogErrorFormat("Bink Movie Open Error: {0}", error);
                PrepareForNewBink();
                PlayNextFile();
                return;
            }

            // The clip size is cached for the placement maths in Update.
            BinkPlugin.Bink.GetInfo(_binkHandle, ref _binkInfo);

            _binkClipWidth = _binkInfo.Width;
            _binkClipHeight = _binkInfo.Height;
            BinkPlugin.Bink.Loop(_binkHandle, (uint)_loopCount);

            // Call Wise to play audio from current audio track
            if (!string.IsNullOrEmpty(videoClipDef.WiseAudioTrack))
            {
                // The handle is kept so StopBink can stop the event; 0 means no event was posted.
                _audioHandle = MelbetixAudio.PostEvent(videoClipDef.WiseAudioTrack);
            }

            PrepareForNewBink();
        }

        /// <summary>
        /// Each step checks its own state, so repeated calls add nothing. The shared movie texture
        /// is released even though other instances also use it.
        /// </summary>
        private void StopBink()
        {
            if (_binkHandle != IntPtr.Zero)
                BinkPlugin.Bink.Close(_binkHandle);

            _binkHandle = IntPtr.Zero;

            FreeRenderTexture();

            if (_audioHandle != 0)
                MelbetixAudio.Stop(_audioHandle, 0.0f);

            _audioHandle = 0;
        }

        /// <summary>
        /// The next GetMovieTexture call acquires a new texture at the current display size.
        /// </summary>
        public static void FreeRenderTexture()
        {
            if (_movieTexture != null)
            {
                RenderTexture.ReleaseTemporary(_movieTexture);
                _movieTexture = null;
            }
        }
        /// <summary>
        /// Called by BinkTriggerable when it leaves its None state.
        /// </summary>
        public static void IncrementNumberOfRenderToTextureUsers()
        {
            _renderToTextureUsers++;
        }

        /// <summary>
        /// At zero, this logs and returns instead of going negative.
        /// </summary>
        public static void DecrementNumberOfRenderToTextureUsers()
        {
            if (_renderToTextureUsers == 0)
            {
                DebugMelbetix.LogError("Odd number of calls to DecrementNumberOfRenderToTextureUsers detected");
                return;
            }

            _renderToTextureUsers--;
        }

        /// <summary>
        /// Keeps the end-of-frame loop idle when no triggerable is counted and no movie texture
        /// exists.
        /// </summary>
        static bool ShouldRunEndOfFrame
        {
            get { return _renderToTextureUsers > 0 || (_movieTexture != null && _movieTexture.IsCreated()); }
        }

        /// <summary>
        /// Public and static; changed through Increment and Decrement, which BinkTriggerable calls
        /// in pairs.
        /// </summary>
        public static int _renderToTextureUsers = 0;

        /// <summary>
        /// Runs forever once started, waking after each frame has rendered.
        /// </summary>
        static IEnumerator EndOfFrame()
        {
            while (true)
            {
                yield return new WaitForEndOfFrame();

                if (ShouldRunEndOfFrame)
                {
                    // Call after all Bink::ScheduleToTexture and before Bink::Draw
                    BinkPlugin.Bink.AllScheduled();

                    // The input render target _should_ already exist, but it gets destroyed and rebuilt on an unknown
                    // schedule on D3D11. This call will also move the command buffers around to other platforms, so you
                    // don't cache stale buffers (which is safe for DX12 too).
                    BinkPlugin.Bink.SetOverlayRenderBuffer(Display.main.colorBuffer.GetNativeRenderBufferPtr(), Display.main.renderingWidth, Display.main.renderingHeight);

                    // The active target is cleared for the plugin event and then restored. The
                    // blit copies the movie texture onto whatever target was active before.
                    RenderTexture oldRT = RenderTexture.active;
                    RenderTexture.active = null;
                    GL.IssuePluginEvent(BinkPlugin.Bink.GetUnityEventFunc(), (int)UnityPluginCommands.ProcessAndDrawNoWait);
                    RenderTexture.active = oldRT;

                    if (_movieTexture != null)
                        Graphics.Blit(_movieTexture, RenderTexture.active);
                }
            }
        }

        /// <summary>
        /// OverlayFillScreen has no branch in Update and uses the default full-screen rectangle.
        /// </summary>
        private enum DrawStyles
        {
            OverlayFillScreenWithAspectRatio,
            OverlayFillScreen,
            OverlayOriginalMovieSize,
        };
    }
}
