using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using BinkPlugin;
using System;
using System.Collections.Generic;
using Melbetix.SuperLucky.Achievements;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.UserManagement;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;
using Melbetix.SuperLucky.Ui;
using Melbetix.Unity.Cryptography;
using Melbetix.SuperLucky.Records;

namespace Melbetix.Unity.Bink
{
    public class BinkUnityCinematic : MonoBehaviour
    {
        [Serializable]
        public class SubtitleEntry
        {
            public string StringToDisplay;
            public uint StartFrame;
            public uint EndFrame;

            public bool IsValid { get { return StartFrame < EndFrame && !string.IsNullOrEmpty(StringToDisplay); } }
        }

        [Serializable]
        public class VideoClipDefinition
        {
            [FormerlySerializedAs("VideoToShow")]
            public string VideoToShow4k;
            public string VideoToShow1080p;
            public bool RestrictToSpecialSku;
            public bool MuteAudio;
            public string WiseAudioTrack;
            public List<SubtitleEntry> Subtitles;
            public bool HasSubtitles { get { return Subtitles != null && Subtitles.Count > 0; } }
        }

        [SerializeField]
        private Canvas _subtitleScreenCanvas;

        [SerializeField]
        private TMPro.TextMeshPro _subtitleText;

        [SerializeField]
        private global::I2.Loc.Localize _subtitleTextLoc;

        public static BinkUnityCinematic IntroInstance { get; private set; }
        public static BinkUnityCinematic OutroInstance { get; private set; }

        [SerializeField]
        private SuperLucky.Ui.CinematicVideoType _videoType;

        private bool _forceSubtitles = false;

        [SerializeField]
        private List<VideoClipDefinition> _videosToShowWithSubtitles = new List<VideoClipDefinition>();

        [SerializeField]
        private DrawStyles drawStyle = DrawStyles.OverlayFillScreenWithAspectRatio;

        [SerializeField]
        private int _loopCount = 1;

        [SerializeField]
        private Vector2 _destinationUpperLeft = new Vector2(0, 0);

        [SerializeField]
        private Vector2 _destinationLowerRight = new Vector2(1, 1);

        [SerializeField]
        private Vector2 _destinationUpperLeftClamp = new Vector2(-1, -1);

        [SerializeField]
        private Vector2 _destinationLowerRightClamp = new Vector2(-1, -1);

        [SerializeField]
        private BinkPlugin.Bink.SoundTrackTypes _soundOutput = BinkPlugin.Bink.SoundTrackTypes.SndSimple;

        [SerializeField]
        private int _layerDepth = 0;

        [SerializeField]
        private Color _initialClearColor = Color.black;

        [SerializeField]
        private BinkPlugin.Bink.BufferingTypes ioBuffering;

        [SerializeField]
        private int _soundTrackOffset = 0;

        [SerializeField]
        private bool _loadNextLevelAfterSequence = false;

        [SerializeField]
        private string _nextLevelToLoad;

        [SerializeField]
        private bool _dynamicallyScaleCanvas = false;

        [SerializeField]
        private Vector2 _dynamicallyScaledCanvasRefResolution = new Vector2(1280, 720);

        // state

        private System.IntPtr _binkHandle = System.IntPtr.Zero;
        private BinkPlugin.Bink.Info _binkInfo = new BinkPlugin.Bink.Info();
        private float _firstTimeGetMovieTextureFailed = -1.0f;
        private bool _cancelVideo = false;

        private uint _audioHandle = 0;

        private int _currentVideoIndex = 0;
        private uint _currentVideoSubtitleIndex = 0;
        private bool _subtitleOn = false;

        private float _binkClipWidth;
        private float _binkClipHeight;

        private enum DrawStyles {
            OverlayFillScreenWithAspectRatio = 0,
            OverlayFillScreen,
            OverlayOriginalMovieSize
        };

        public static void Play(CinematicVideoType videoType)
        {
            BinkUnityCinematic playedInstance = null;

            switch (videoType)
            {
                case CinematicVideoType.Undefined:
                    break;
                case CinematicVideoType.Intro:
                    playedInstance = IntroInstance;
                    break;
                case CinematicVideoType.Outro:
                    playedInstance = OutroInstance;
                    break;
                default:
                    throw new NotImplementedException(videoType.ToString());
            }

            if (playedInstance != null)
            {
#if !DISABLE_AUDIO
				MelbetixAudio.PostEvent("Level_Transition_Fade_In");
#endif
                playedInstance.Clear();
                playedInstance.PlayCurrentVideo();
            }
        }

        private VideoClipDefinition GetCurrentVideoClip()
        {
            if (_videosToShowWithSubtitles == null)
            {
                return null;
            }

            if (_currentVideoIndex >= _videosToShowWithSubtitles.Count)
            {
                return null;
            }

            return _videosToShowWithSubtitles[_currentVideoIndex];
        }

        private SubtitleEntry GetCurrentSubtitle()
        {
            var videoClip = GetCurrentVideoClip();
            if (videoClip == null)
            {
                return null;
            }

            var subtitleIndex = (int)_currentVideoSubtitleIndex;
            if (subtitleIndex >= videoClip.Subtitles.Count)
            {
                return null;
            }

            return videoClip.Subtitles[subtitleIndex];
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

        private void OnDestroy()
        {
            switch (_videoType)
            {
                case CinematicVideoType.Intro:
                    IntroInstance = null;
                    break;
                case CinematicVideoType.Outro:
                    OutroInstance = null;
                    break;
            }
        }

        private void Start()
        {
        }

        private bool IsPlaying()
        {
            return _binkHandle != System.IntPtr.Zero;
        }

        // Update is called once per frame
        private void Update()
        {
            if (!IsPlaying())
            {
                return;
            }

            if (TitleScreen.UserWasSignedOut)
            {
                StopBink();
                return;
            }

            BinkPlugin.Bink.GetInfo(_binkHandle, ref _binkInfo);

            if (_binkInfo.PlaybackState == 3) // done
            {
                StopBink();
                PlayNextFile();
                return;
            }

            var textureRect = new Rect(_destinationUpperLeft.x, _destinationUpperLeft.y, _destinationLowerRight.x, _destinationLowerRight.y);
            var viewportSize = BinkUnity.get_viewport_size();

            switch (drawStyle)
            {

                case DrawStyles.OverlayFillScreenWithAspectRatio:

                    textureRect.width = _binkClipWidth / viewportSize.x;
                    textureRect.height = _binkClipHeight / viewportSize.y;

                    if (textureRect.width > textureRect.height)
                    {
                        textureRect.height /= textureRect.width;
                        textureRect.width = 1.0f;
                    }
                    else
                    {
                        textureRect.width /= textureRect.height;
                        textureRect.height = 1.0f;
                    }

                    textureRect.x = (1.0f - textureRect.width) / 2.0f;
                    textureRect.y = (1.0f - textureRect.height) / 2.0f;

                    textureRect.width += textureRect.x;
                    textureRect.height += textureRect.y;

                    break;
                case DrawStyles.OverlayOriginalMovieSize:

                    textureRect.x = (viewportSize.x - _binkClipWidth) / (2.0f * viewportSize.x);
                    textureRect.y = (viewportSize.y - _binkClipHeight) / (2.0f * viewportSize.y);
                    textureRect.width = _binkClipWidth / viewportSize.x + textureRect.x;
                    textureRect.height = _binkClipHeight / viewportSize.y + textureRect.y;

                    break;
            }

            if (SubtitlesEnabled())
            {
                // Apply clamping
                if (_destinationUpperLeftClamp.x >= 0.0f)
                {
                    textureRect.x = Math.Min(textureRect.x, _destinationUpperLeftClamp.x);
                }

                if (_destinationUpperLeftClamp.y >= 0.0f)
                {
                    textureRect.y = Math.Min(textureRect.y, _destinationUpperLeftClamp.y);
                }

                if (_destinationLowerRightClamp.x >= 0.0f)
                {
                    textureRect.width = Math.Min(textureRect.width, _destinationLowerRightClamp.x);
                }

                if (_destinationLowerRightClamp.y >= 0.0f)
                {
                    textureRect.height = Math.Min(textureRect.height, _destinationLowerRightClamp.y);
                }
            }

            var rt = BinkUnity.GetMovieTexture(_initialClearColor);
            if (rt == null)
            {
                HandleNullMovieTextureOnUpdate();
                return;
            }

            _firstTimeGetMovieTextureFailed = -1.0f;

            if (_subtitleScreenCanvas != null &&
                _subtitleScreenCanvas.worldCamera != null &&
                _subtitleScreenCanvas.worldCamera.targetTexture != rt)
            {
                _subtitleScreenCanvas.worldCamera.targetTexture = rt;
            }

            BinkPlugin.Bink.ScheduleToTexture(_binkHandle,
                textureRect.x, textureRect.y, textureRect.width, textureRect.height,
                _layerDepth,
                rt.GetNativeTexturePtr(), (uint)rt.width, (uint)rt.height
            );
            OnFrameReady(_binkInfo.FrameNum);
            if (_dynamicallyScaleCanvas)
            {
                // need to set the Canvas' width/height based on _dynamicallyScaledRefResolution to maintain an approximate size
                // from the reference resolution while incorporating the aspect ratio change into this

                var scaler = _subtitleScreenCanvas.GetComponent<CanvasScaler>();
                if (scaler != null && _dynamicallyScaledCanvasRefResolution.x > 1.0f && _dynamicallyScaledCanvasRefResolution.y > 1.0f)
                {
                    scaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
                    float refAspect = _dynamicallyScaledCanvasRefResolution.x / _dynamicallyScaledCanvasRefResolution.y;
                    scaler.scaleFactor = refAspect * _subtitleScreenCanvas.worldCamera.pixelHeight / _dynamicallyScaledCanvasRefResolution.x;
                }
                else
                {
                    DebugMelbetix.LogError("To dynamically scale subtitles, a CanvasScaler must be present and _dynamicallyScaledRefResolution must be > 0");
                }
            }
        }

        private void CancelVideo()
        {
            if (_cancelVideo)
            {
                return;
            }

            _cancelVideo = true;
            StopBink();
            PlayNextFile();
        }

        private void HandleNullMovieTextureOnUpdate()
        {
            if (_firstTimeGetMovieTextureFailed < 0.0f)
            {
                _firstTimeGetMovieTextureFailed = Time.realtimeSinceStartup;
                return;
            }

            var failureTime = Time.realtimeSinceStartup - _firstTimeGetMovieTextureFailed;
            if (failureTime >= 5.0f)
            {
                _firstTimeGetMovieTextureFailed = -1.0f;
                CancelVideo();
            }
        }

        private void OnFrameReady(uint frameIndex)
        {
            var subtitle = GetCurrentSubtitle();
            if (subtitle == null)
            {
                return;
            }

            // If there's an invalid entry (such as missing text) then
            // we should not update subtitles, just returning early will
            // ensure that we use the "next new" subtitle when a valid
            // one appears
            if (!subtitle.IsValid)
            {
                return;
            }

            // This should be last on this function, the fields it modifies
            // must not be part of the work above, subtitles may be disabled
            // during gameplay
            if (!SubtitlesEnabled())
            {
                return;
            }

            if (!_subtitleOn)
            {
                if (frameIndex >= subtitle.StartFrame)
                {
                    SetSubtitle(subtitle.StringToDisplay);
                }
            }
            else
            {
                if (frameIndex >= subtitle.EndFrame)
                {
                    ClearSubtitle();
                    _currentVideoSubtitleIndex++;
                }
            }
        }

        private void OnDisable()
        {
            StopBink();
        }

        private void Clear()
        {
            _cancelVideo = false;
            _audioHandle = 0;
            _binkHandle = System.IntPtr.Zero;

            _currentVideoIndex = 0;
            _firstTimeGetMovieTextureFailed = -1.0f;
        }

        private bool SubtitlesEnabled()
        {
            return PersistentSettings.Instance.SubtitlesEnabled || _forceSubtitles;
        }

        public void PlayCurrentVideo()
        {
            string file = null;
            while (true)
            {
                var currentVideo = GetCurrentVideoClip();
                if (currentVideo == null)
                {
                    break;
                }

                if (currentVideo.RestrictToSpecialSku &&
!GameConfiguration.Instance.IsRestrictedSKU)
                {
                    ++_currentVideoIndex;
                    continue;
                }

                if (_cancelVideo && !currentVideo.RestrictToSpecialSku)
                {
                    ++_currentVideoIndex;
                    continue;
                }

                file = currentVideo.VideoToShow4k;
                PlayBink(currentVideo, file);
                return;
            }

            OnVideosFinished();
        }

        public void PlayNextFile()
        {
            ++_currentVideoIndex;
            PlayCurrentVideo();
        }

        private void OnVideosFinished()
        {
            _cancelVideo = false;
            if (_loadNextLevelAfterSequence)
            {
#if !DISABLE_ACHIEVEMENTS
                if (SuperLuckyRecordManager.Instance != null &&
                    SuperLuckyRecordManager.Instance.GlobalBlackboard != null &&
                    _videoType == CinematicVideoType.Intro)
                {
                    var achievements = TypeRegistry.Resolve<IAchievementHandler>();
                    if (achievements != null)
                    {
                        var achievementID = AchievementTable.AchievementIdToString(AchievementTable.Achievements.ACH_PROLOGUE);
                        achievements.UnlockAchievement(achievementID);
                    }

                    SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool("Intro_Finished", true, this);
                }
#endif
                if (!string.IsNullOrEmpty(_nextLevelToLoad))
                {
                    if (GameHook.Instance != null)
                    {
                        GameHook.Instance.LoadScene(_nextLevelToLoad, GameHook.LoadType.Start);
                    }
                }
                else
                {
                    StartCoroutine(Game.LoadNextLevelAsync());
                }
            }
        }

        public void PlayBink(VideoClipDefinition videoClipDef, string fileName)
        {
            if (IsPlaying())
            {
                return;
            }

            _audioHandle = 0;
            _currentVideoSubtitleIndex = 0;
            _subtitleOn = false;

            // We might not have a filename to open if the Video is not being played on restricted SKUs
            // Continue to cleanup
            if (fileName.Length != 0)
            {
                // Open Video
                string filePath;
                ulong fileOffset = 0ul;

                // Files within the apk (android) can be read using the apk itself (which we already have an absolute path to since the Application class is fully initialized by the time we're in BinkUnity.Play).
                // Open the file in the apk using:
                // 1) the absolute path to the apk,
                // 2) the offset to where the file starts within the apk,
                // 3) the filename.
                // NOTE: Only works with files that are STORED in the apk (not files that are DEFLATED, other samples use avplugin/corelibs which use URLs instead).
                if (Application.platform == RuntimePlatform.Android)
                {
                    filePath = Application.dataPath;
                    fileOffset = BinkPlugin.Bink.GetFileOffset(filePath, fileName);
                }
                else
                {
                    filePath = System.IO.Path.Combine(Application.streamingAssetsPath, fileName);
                }

                var soundOutput = _soundOutput;
                if (videoClipDef.MuteAudio)
                {
                    soundOutput = BinkPlugin.Bink.SoundTrackTypes.SndNone;
                }

                _binkHandle = BinkPlugin.Bink.Open(filePath, soundOutput, _soundTrackOffset, ioBuffering, fileOffset);
                if (_binkHandle == System.IntPtr.Zero)
                {
                    var error = BinkPlugin.Bink.GetError();
                    UnityEngine.Debug.LogErrorFormat("Bink Movie Open Error: {0}", error);
                }
                else
                {
                    BinkPlugin.Bink.GetInfo(_binkHandle, ref _binkInfo);
                    _binkClipWidth = _binkInfo.Width;
                    _binkClipHeight = _binkInfo.Height;

                    BinkPlugin.Bink.Loop(_binkHandle, (uint)_loopCount);

                    if (!string.IsNullOrEmpty(videoClipDef.WiseAudioTrack))
                    {
                        _audioHandle = MelbetixAudio.PostEvent(videoClipDef.WiseAudioTrack);
                    }
                }
            }

            if (_subtitleText != null)
            {
                _subtitleText.SetText(string.Empty);
            }

            BinkUnity.PrepareForNewBink();

            if (_binkHandle == System.IntPtr.Zero)
            {
                PlayNextFile();
            }
        }

        // Clean up
        private void StopBink()
        {
            if (_binkHandle != System.IntPtr.Zero)
            {
                BinkPlugin.Bink.Close(_binkHandle);
            }

            _binkHandle = System.IntPtr.Zero;

            if (_subtitleScreenCanvas != null && _subtitleScreenCanvas.worldCamera != null)
            {
                _subtitleScreenCanvas.worldCamera.targetTexture = null;
            }

            BinkUnity.FreeRenderTexture();

            if (_audioHandle != 0)
            {
                MelbetixAudio.Stop(_audioHandle);
            }
            _audioHandle = 0;
        }

        private void ClearSubtitle()
        {
            _subtitleText.SetText(string.Empty);
            _subtitleOn = false;
        }

        private void SetSubtitle(string subtitle)
        {
            _subtitleTextLoc.SetTerm(subtitle, null);
            _subtitleOn = true;
        }
    }
}
