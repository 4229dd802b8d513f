/*
 * Plays an intro sequence made either of video clips with frame-timed subtitles or, when no clips
 * are listed, of sprites faded in turn over an image. DoSequence starts whichever applies, either
 * from Start when _doSequenceOnStart is set or when called directly. It keeps the running
 * coroutine in _sequenceRoutine so that a restart or EndSequence can stop it. Video playback waits
 * on VideoPlayer callbacks that set the prepared, error and done flags the coroutine polls, while
 * OnFrameReady steps through the current clip's subtitles. After either sequence it can load the
 * next level. When the active scene is the intro cinematic, the sprite sequence records the intro
 * as finished and loads the first hub instead.
 */
namespace Melbetix.SuperLucky.Ui
{
    using Game = global::Game;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using Melbetix.Unity.Audio;

    using Global;
    using TMPro;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using UnityEngine.UI;
    using UnityEngine.Video;
    using Records;
    using Melbetix.Unity.Debug;

    [RequireComponent(typeof(AudioSource), typeof(VideoPlayer))]
    public class UILogoTrainCinematic : MonoBehaviour
    {
        #region private variables
        [SerializeField]
        private Image _image;

        [SerializeField]
        private Image _fadeOverlay;

        [SerializeField]
        private float _fadeDuration = 0.5f;

        [SerializeField]
        private float _introFadeDuration = 1f;

        [SerializeField]
        private float _outroFadeDuration = 1f;

        [SerializeField]
        private float _showDuration = 2f;

        [SerializeField]
        private List<Sprite> _spritesToShow = new List<Sprite>();

        [SerializeField]
        private TextMeshPro _subtitleText = null;

        [SerializeField]
        private I2.Loc.Localize _subtitleLocalizeComponent;


        [SerializeField]
        private bool _doSequenceOnStart;

        [SerializeField]
        private bool _loadNextLevelAfterSequence;

        [SerializeField]
        private bool _loop;

        private Coroutine _sequenceRoutine;
        private VideoPlayer _videoPlayer;
        private VideoSource _videoSource;
        private AudioSource _audioSource;

        /// <summary>
        /// Compared case-insensitively with the active scene name to decide whether finishing the
        /// sprite sequence marks the intro as done.
        /// </summary>
        private const string _introScene = "LW_Intro_Cinematic";
        #endregion

        #region nested types
        /// <summary>
        /// The frame numbers are compared against the video player's frame index. The text is
        /// passed to the localization component as a term, not shown verbatim.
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
            public bool HasSubtitles { get { return Subtitles != null && Subtitles.Count > 0; } }
            /// <summary>
            /// A clip with this flag plays only when GameConfiguration reports a restricted SKU and
            /// is skipped otherwise.
            /// </summary>
            public bool RestrictToSpecialSku;
            public List<SubtitleEntry> Subtitles;
        }

        [SerializeField] private List<VideoClipDefinition> _videosToShowWithSubtitles = new List<VideoClipDefinition>();
        #endregion

        #region private variables
        private bool _videoPrepared = false;
        private bool _videoError = false;
        /// <summary>
        /// Set by OnLoopPointReached when the clip reaches its end, which ends the play wait for
        /// that clip.
        /// </summary>
        private bool _videoDone = false;
        private int _currentVideoIndex = 0;
        /// <summary>
        /// Index into the current clip's subtitle list, reset to zero before and after each clip.
        /// </summary>
        private int _currentSubtitleIndex = 0;
        /// <summary>
        /// Tells OnFrameReady whether it is waiting for the current entry's start frame (false) or
        /// its end frame (true).
        /// </summary>
        private bool _subtitleOn = false;
        private bool _cancelVideo = false;
        #endregion

        #region Getters
        VideoClipDefinition GetCurrentVideo()
        {
            if (_currentVideoIndex >= _videosToShowWithSubtitles.Count)
                return null;
            return _videosToShowWithSubtitles[_currentVideoIndex];
        }

        SubtitleEntry GetCurrentSubtitle()
        {
            var videoData = GetCurrentVideo();
            if (videoData == null)
                return null;
            // Past the last entry this returns null, which makes OnFrameReady do nothing for the
            // rest of the clip.
            if (_currentSubtitleIndex >= videoData.Subtitles.Count)
                return null;
            return videoData.Subtitles[_currentSubtitleIndex];
        }

        private float GetSpriteOpacity(Image image)
        {
            // A missing image reads as fully transparent, so fading a null image starts from zero.
            return image != null ? image.color.a : 0f;
        }

        private void SetSpriteOpacity(Image image, float ratio)
        {
            if (image == null)
            {
                return;
            }

            var spriteColor = image.color;
            spriteColor.a = ratio;
            image.color = spriteColor;
        }
        #endregion
        #region fading
        private IEnumerator FadeSprite(Image image, float from, float to, float duration)
        {
            // Unscaled time keeps the fade at its set speed whatever Time.timeScale is. For
            // example, fading from 1 to 0 over 0.5 seconds gives an opacity of 0.5 at 0.25
            // seconds.
            var startTime = Time.unscaledTime;
            var endTime = startTime + duration;
            while (Time.unscaledTime < endTime)
            {
                var currentRatio = (Time.unscaledTime - startTime) / duration;
                var opacity = Mathf.Lerp(from, to, currentRatio);
                this.SetSpriteOpacity(image, opacity);
                yield return null;
            }

            // The loop exits before the ratio reaches 1, so the target value is set explicitly.
            // With a duration of zero or less the loop never runs, and this jumps straight to the
            // target without dividing.
            this.SetSpriteOpacity(image, to);
        }

        private IEnumerator FadeSpriteOut(Image image, float duration)
        {
            yield return this.StartCoroutine(this.FadeSprite(image, this.GetSpriteOpacity(image), 0f, duration));
        }

        private IEnumerator FadeSpriteIn(Image image, float duration)
        {
            yield return this.StartCoroutine(this.FadeSprite(image, this.GetSpriteOpacity(image), 1f, duration));
        }

        private IEnumerator ShowNextSprite(Image image, Sprite sprite)
        {
            // Fades the current sprite out only if it is visible, then swaps in the new sprite and
            // fades it in, each fade taking _fadeDuration.
            if (this.GetSpriteOpacity(image) > 0f)
            {
                yield return this.StartCoroutine(this.FadeSpriteOut(image, this._fadeDuration));
            }

            image.sprite = sprite;

            yield return this.StartCoroutine(this.FadeSpriteIn(image, this._fadeDuration));
        }
        #endregion

        #region sprite sequence
        private IEnumerator DoSpriteSequence()
        {
            // The image starts hidden, so the first sprite fades in from transparent after the
            // overlay has faded away over the intro duration.
            this.SetSpriteOpacity(this._image, 0f);

            if (this._fadeOverlay != null)
            {
                yield return this.StartCoroutine(this.FadeSprite(this._fadeOverlay, 1f, 0f, this._introFadeDuration));
            }

            var currentSpriteIndex = 0;
            while (currentSpriteIndex < this._spritesToShow.Count)
            {
                yield return this.StartCoroutine(this.ShowNextSprite(this._image, this._spritesToShow[currentSpriteIndex]));

                // WaitForSeconds uses scaled time, unlike the fades, so the hold between sprites
                // follows Time.timeScale.
                yield return new WaitForSeconds(this._showDuration);

                ++currentSpriteIndex;
                // With _loop set and at least one sprite, the index wraps to zero, so the while
                // loop never ends and the level load below is not reached.
                if (this._loop && currentSpriteIndex >= this._spritesToShow.Count)
                {
                    currentSpriteIndex = 0;
                }
            }

            if (this._loadNextLevelAfterSequence)
            {
                if (this._fadeOverlay != null)
                {
                    // Fading the overlay to opaque covers the screen before the load. Without an
                    // overlay, the image itself fades out instead.
                    yield return this.StartCoroutine(this.FadeSpriteIn(this._fadeOverlay, this._fadeDuration));
                }
                else
                {
                    yield return this.StartCoroutine(this.FadeSpriteOut(this._image, this._fadeDuration));
                }
                if (!String.Equals(SceneManager.GetActiveScene().name, _introScene, StringComparison.InvariantCultureIgnoreCase))
                {
                    yield return this.StartCoroutine(Game.LoadNextLevelAsync());
                }
                else
                {
                    // just played the intro cinematic, mark intro as done and jump to the hub
                    if (SuperLuckyRecordManager.Instance != null )
                    {
                        // Setting this flag is what stops UILoadLevelOnClick from redirecting
                        // first-hub loads to the intro again.
                        SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool("Intro_Finished", true, this);
                    }
                    GameHook.Instance.LoadScene("Chapter01_Hub_Skyworld", GameHook.LoadType.Start);
                }
            }
        }

        private IEnumerator ActionFadeRoutine(System.Action onComplete)
        {
            // Stopping the main sequence first keeps its fades and level load from running
            // alongside the outro fade.
            if (this._sequenceRoutine != null)
            {
                this.StopCoroutine(this._sequenceRoutine);
                this._sequenceRoutine = null;
            }

            // fade new content in, fade ourselves out
            if (this._fadeOverlay != null)
            {
                yield return this.StartCoroutine(this.FadeSpriteIn(this._fadeOverlay, this._outroFadeDuration));
            }
            else
            {
                yield return this.StartCoroutine(this.FadeSpriteOut(this._image, this._outroFadeDuration));
            }

            if (onComplete != null)
            {
                onComplete();
            }

            // Deactivating the object also stops any coroutine still running on it.
            this.gameObject.SetActive(false);
        }
        #endregion

        #region video sequence
        private IEnumerator DoVideoSequence()
        {
            _videoPlayer = this.GetComponent<VideoPlayer>();
            _audioSource = this.GetComponent<AudioSource>();

            _audioSource.playOnAwake = true;

            _videoPlayer.playOnAwake = true;
            // These callbacks only set flags that the loops below poll, apart from OnFrameReady,
            // which steps through the subtitles.
            _videoPlayer.errorReceived += OnVideoError;
            _videoPlayer.prepareCompleted += OnVideoPrepared;
            _videoPlayer.frameReady += OnFrameReady;
            _videoPlayer.loopPointReached += OnLoopPointReached;

            _videoPlayer.EnableAudioTrack(0, true);
            _videoPlayer.SetTargetAudioSource(0, _audioSource);
            _videoPlayer.source = VideoSource.VideoClip;
            _videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;

            this._currentSubtitleIndex = 0;
            ClearSubtitle();

            if (this._videoPlayer != null && this._audioSource != null)
            {
                this._currentVideoIndex = 0;
                while (this._currentVideoIndex < this._videosToShowWithSubtitles.Count)
                {
                    VideoClipDefinition clipdef = this.GetCurrentVideo();
                    // Restricted clips are skipped on other builds, but the index still advances
                    // at the bottom of the loop.
                    if (clipdef.RestrictToSpecialSku && !GameConfiguration.Instance.IsRestrictedSKU)
                    {
                        // skip to next video
                    }
                    else
                    {
                        // Frame events are requested only for clips with subtitles, so
                        // OnFrameReady only runs while the current clip has a non-empty subtitle
                        // list.
                        _videoPlayer.sendFrameReadyEvents = false;
                        if (clipdef.HasSubtitles)
                        {
                            _videoPlayer.sendFrameReadyEvents = true;
                        }

                        _videoPlayer.clip = clipdef.VideoToShow;
                        #region prepare
                        _videoPrepared = false;
                        _videoError = false;
                        _videoDone = false;
                        _videoPlayer.Prepare();
                        // Waits one frame at a time until preparation succeeds or an error is
                        // reported. Only a prepared player is played, and otherwise the clip goes
                        // straight to clean-up.
                        while (_videoPrepared == false && _videoError == false)
                        {
                            yield return null;
                        }
                        #endregion
                        if (_videoPlayer.isPrepared)
                        {
                            #region play
                            // Video player has prepared so PLAY THE VIDEO
                            _videoPlayer.Play();
                            _audioSource.Play();

                            // video plays
                            while (!_cancelVideo && !_videoError && !_videoDone)
                            {
                                yield return null;
                            }
                            #endregion
                        }
                        // clean up
                        _videoPlayer.Stop();
                        _audioSource.Stop();

                        this._currentSubtitleIndex = 0;
                        ClearSubtitle();
                    }
                    this._currentVideoIndex++;
                }

                if (this._loadNextLevelAfterSequence)
                {
					// need Game asset setup filled out (use GameConfiguration)
					if (GameConfiguration.Instance == null)
					{
                        DebugMelbetix.LogError("GameConfiguration.Instance is null, won't be able to call LoadAssetsAsyncRoutine");
					}
					// The two routines are yielded in order, so the configuration's assets finish
					// loading before the next level load begins.
					yield return GameConfiguration.Instance.LoadAssetsAsyncRoutine();
					yield return Game.LoadNextLevelAsync();
				}
			}
        }

        private void OnLoopPointReached(UnityEngine.Video.VideoPlayer source)
        {
            _videoDone = true;
        }

        private void OnVideoPrepared(UnityEngine.Video.VideoPlayer source)
        {
            _videoPrepared = true;
        }

        private void OnVideoError(UnityEngine.Video.VideoPlayer source, string message)
        {
            DebugMelbetix.LogError("Failed to prepare video with error: " + message);
            _videoError = true;
        }

        #region subtitles
        void ClearSubtitle()
        {
            if (this._subtitleText != null)
            {
                this._subtitleText.SetText(string.Empty);
            }

            this._subtitleOn = false;
        }

        void SetSubtitle(string subtitle)
        {
            // The subtitle goes through the localization component as a term, while ClearSubtitle
            // writes empty text directly.
            _subtitleLocalizeComponent.SetTerm(subtitle);
            this._subtitleOn = true;
        }
        #region OnFrameReady
        public void OnFrameReady(UnityEngine.Video.VideoPlayer source, long frameIdx)
        {
            var subtitleNow = this.GetCurrentSubtitle();
            if (subtitleNow == null)
            {
                return;
            }

            // Each frame event moves at most one step: it shows the entry once its start frame is
            // reached, or clears it and advances once its end frame is reached. With entries at
            // frames 10 to 40 and 50 to 80, frame 10 shows the first, frame 40 clears it, and
            // frame 50 shows the second.
            if (this._subtitleOn == false)
            {
                if (frameIdx >= subtitleNow.StartFrame)
                {
                    this.SetSubtitle(subtitleNow.StringToDisplay);
                }
            }
            else
            {
                if (frameIdx >= subtitleNow.EndFrame)
                {
                    this.ClearSubtitle();
                    ++this._currentSubtitleIndex;
                }
            }
        }

        #endregion
        #endregion
        #endregion

        #region exposed methods
        public void DoSequence()
        {
            // StartCoroutine needs an active object, so the object is activated first, and any
            // previous run is stopped before a new one starts.
            this.gameObject.SetActive(true);
            if (this._sequenceRoutine != null)
            {
                this.StopCoroutine(this._sequenceRoutine);
            }
            
            // Video clips take precedence, and sprites are used only when no clips are listed.
            // With neither, nothing starts.
            if (this._videosToShowWithSubtitles.Count > 0)
            {
                this._sequenceRoutine = this.StartCoroutine(this.DoVideoSequence());
            }
            else if (this._spritesToShow.Count > 0)
            {
                this._sequenceRoutine = this.StartCoroutine(this.DoSpriteSequence());
            }
        }

        public void EndSequence(Action onComplete)
        {
            // Activating the object lets the fade coroutine start even if the object had been
            // hidden.
            this.gameObject.SetActive(true);
            this.StartCoroutine(this.ActionFadeRoutine(onComplete));
        }
        #endregion

        #region unity methods
        private void Start()
        {
            if (_doSequenceOnStart)
            {
                DoSequence();
            }
            Game.EnsureSetup();
        }

		private void Update()
		{
		}
        #endregion
	}
}
