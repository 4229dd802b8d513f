/*
 * Plays a start-up sequence and can then move on to another scene. The sequence is either video
 * clips with frame-timed subtitles or, when no videos are set, a slideshow of sprites with fades.
 * DoSequence or the Start flag launches a single coroutine held in _sequenceRoutine. EndSequence
 * stops that coroutine, fades the screen out, runs a callback and deactivates the object. Videos
 * are prepared and played one after another, and VideoPlayer frame events advance the subtitle
 * index; the coroutine and these callbacks share the current video and subtitle indices. All fades
 * use unscaled time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky.Config;
using Melbetix.SuperLucky.Records;
using Melbetix.Unity.Debug;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Melbetix.SuperLucky.Ui
{
  using Game = global::Game;
  public class UiSplashScreen : MonoBehaviour
  {
    /// <summary>
    /// One caption, shown once the video reaches StartFrame and removed at EndFrame; entries are
    /// used in list order.
    /// </summary>
    [Serializable]
    public class SubtitleEntry
    {
      public int StartFrame;
      public int EndFrame;
      /// <summary>
      /// Passed to the Localize component as a term rather than shown as raw text.
      /// </summary>
      public string StringToDisplay;
    }

    [Serializable]
    public class VideoClipDefinition
    {
      public VideoClip VideoToShow;
      public List<SubtitleEntry> Subtitles;
    }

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
    private List<VideoClipDefinition> _videosToShowWithSubtitles = new List<VideoClipDefinition>();
    [SerializeField]
    private TextMeshPro _subtitleText;
    [SerializeField]
    private I2.Loc.Localize _subtitleLocalizeComponent;

    [SerializeField]
    private bool _doSequenceOnStart;
    [SerializeField]
    private bool _loadNextLevelAfterSequence;
    [SerializeField]
    private bool _loop;
    [SerializeField]
    private bool _isInstance;

    private Coroutine _sequenceRoutine;
    private VideoPlayer _videoPlayer;
    private VideoSource _videoSource;
    private AudioSource _audioSource;
    private const string _introScene = "LW_Intro_Cinematic";
    private bool _isPreparing;
    private int _currentVideoIndex;
    private int _currentSubtitleIndex;
    private bool _subtitleOn;

    public static UiSplashScreen Instance
    {
      get;
      private set;
    }

    private VideoClipDefinition GetCurrentVideo()
    {
      if (_currentVideoIndex >= _videosToShowWithSubtitles.Count)
      {
        return null;
      }

      return _videosToShowWithSubtitles[_currentVideoIndex];
    }

    /// <summary>
    /// Returns null once past the last video or the current video's last subtitle, which makes
    /// OnFrameReady do nothing.
    /// </summary>
    private SubtitleEntry GetCurrentSubtitle()
    {
      VideoClipDefinition currVideo = GetCurrentVideo();
      if (currVideo == null)
      {
        return null;
      }

      if (_currentSubtitleIndex >= currVideo.Subtitles.Count)
      {
        return null;
      }

      return currVideo.Subtitles[_currentSubtitleIndex];
    }

    private float GetSpriteOpacity(Image image)
    {
      return image != null ? image.color.a : 0f;
    }

    private void SetSpriteOpacity(Image image, float ratio)
    {
      if (image == null)
      {
        return;
      }

      Color color = image.color;
      color.a = ratio;
      image.color = color;
    }

    /// <summary>
    /// Interpolates alpha over real time, so the fade runs even when the time scale is zero.
    /// Example: from 1 to 0 over 0.5s, at 0.25s in the ratio is 0.5 and alpha is 0.5. The final set
    /// lands exactly on the target, which the loop may stop short of; a zero duration skips the
    /// loop and jumps straight to the target.
    /// </summary>
    private IEnumerator FadeSprite(Image image, float from, float to, float duration)
    {
      float startTime = Time.unscaledTime;
      float endTime = startTime + duration;

      while (Time.unscaledTime < endTime)
      {
        float currentRatio = (Time.unscaledTime - startTime) / duration;
        float opacity = Mathf.Lerp(from, to, currentRatio);
        SetSpriteOpacity(image, opacity);

        yield return null;
      }

      SetSpriteOpacity(image, to);
    }

    /// <summary>
    /// Starts from the current alpha, so an interrupted fade carries on from where it was but still
    /// takes the full duration.
    /// </summary>
    private IEnumerator FadeSpriteOut(Image image, float duration)
    {
      yield return StartCoroutine(FadeSprite(image, GetSpriteOpacity(image), 0f, duration));
    }

    private IEnumerator FadeSpriteIn(Image image, float duration)
    {
      yield return StartCoroutine(FadeSprite(image, GetSpriteOpacity(image), 1f, duration));
    }

    private IEnumerator ShowNextSprite(Image image, Sprite sprite)
    {
      // Skips the fade-out for the first sprite, which starts transparent.
      if (GetSpriteOpacity(image) > 0f)
      {
        yield return StartCoroutine(FadeSpriteOut(image, _fadeDuration));
      }

      image.sprite = sprite;
      yield return StartCoroutine(FadeSpriteIn(image, _fadeDuration));
    }

    private IEnumerator DoSpriteSequence()
    {
      SetSpriteOpacity(_image, 0f);

      if (_fadeOverlay != null)
      {
        yield return StartCoroutine(FadeSprite(_fadeOverlay, 1f, 0f, _introFadeDuration));
      }

      int currentSpriteIndex = 0;

      while (currentSpriteIndex < _spritesToShow.Count)
      {
        yield return StartCoroutine(ShowNextSprite(_image, _spritesToShow[currentSpriteIndex]));
        yield return new WaitForSecondsRealtime(_showDuration);

        currentSpriteIndex++;

        // With _loop set, the index wraps to 0, so the loop never ends and the level change below
        // is reached only without _loop.
        if (_loop && currentSpriteIndex >= _spritesToShow.Count)
        {
          currentSpriteIndex = 0;
        }
      }

      if (_loadNextLevelAfterSequence)
      {
        if (_fadeOverlay != null)
        {
          yield return StartCoroutine(FadeSpriteIn(_fadeOverlay, _fadeDuration));
        }
        else
        {
          yield return StartCoroutine(FadeSpriteOut(_image, _fadeDuration));
        }

        // Outside the intro scene, the game's next level loads. Inside it, the intro is marked
        // finished on the global blackboard and the hub scene loads instead.
        if (!string.Equals(SceneManager.GetActiveScene().name, _introScene, StringComparison.InvariantCultureIgnoreCase))
        {
          yield return StartCoroutine(Game.LoadNextLevelAsync());
        }
        else
        {
          if (SuperLuckyRecordManager.Instance != null)
          {
            SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool("Intro_Finished", true, this);
          }

          GameHook.Instance.LoadScene("Chapter01_Hub_Skyworld", GameHook.LoadType.Start);
        }
      }
    }

    /// <summary>
    /// Stops the running sequence first, so it cannot keep swapping images or load a level during
    /// the outro. The object is deactivated only after the callback, because deactivating it stops
    /// its coroutines, this one included.
    /// </summary>
    private IEnumerator ActionFadeRoutine(Action onComplete)
    {
      if (_sequenceRoutine != null)
      {
        StopCoroutine(_sequenceRoutine);
        _sequenceRoutine = null;
      }

      if (_fadeOverlay != null)
      {
        yield return StartCoroutine(FadeSpriteIn(_fadeOverlay, _outroFadeDuration));
      }
      else
      {
        yield return StartCoroutine(FadeSpriteOut(_image, _outroFadeDuration));
      }

      if (onComplete != null)
      {
        onComplete.Invoke();
      }

      gameObject.SetActive(false);
    }

    /// <summary>
    /// Plays each clip in order, waiting for preparation and then for playback to end before moving
    /// on. Either OnVideoPrepared or OnVideoError clears _isPreparing, and isPrepared then
    /// separates success from failure; a clip that failed to prepare is skipped rather than played.
    /// </summary>
    private IEnumerator DoVideoSequence()
    {
      _videoPlayer = GetComponent<VideoPlayer>();
      _audioSource = GetComponent<AudioSource>();
      _videoPlayer.playOnAwake = true;
      // Required for the frameReady events that drive the subtitles.
      _videoPlayer.sendFrameReadyEvents = true;
      _audioSource.playOnAwake = true;
      _currentVideoIndex = 0;
      _currentSubtitleIndex = 0;
      ClearSubtitle();

      if (_videoPlayer != null &&
          _audioSource != null)
      {
        while (_currentVideoIndex < _videosToShowWithSubtitles.Count)
        {
          _videoPlayer.source = UnityEngine.Video.VideoSource.VideoClip;
          _videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
          _videoPlayer.EnableAudioTrack(0, true);
          _videoPlayer.SetTargetAudioSource(0, _audioSource);
          VideoClipDefinition clipdef = GetCurrentVideo();
          _videoPlayer.clip = clipdef.VideoToShow;

          _videoPlayer.errorReceived += OnVideoError;
          _videoPlayer.prepareCompleted += OnVideoPrepared;
          _videoPlayer.frameReady += OnFrameReady;
          _isPreparing = true;
          _videoPlayer.Prepare();

          while (_isPreparing)
          {
            yield return null;
          }

          if (_videoPlayer.isPrepared)
          {
            _videoPlayer.Play();
            _audioSource.Play();

            // wait until the video is done
            while (_videoPlayer.isPlaying)
            {
              yield return null;
            }
          }

          ++_currentVideoIndex;
          // Subtitle indices are per clip, so the next clip starts from its first entry.
          _currentSubtitleIndex = 0;
          ClearSubtitle();
        }

        if (_loadNextLevelAfterSequence)
        {
          if (!string.Equals(SceneManager.GetActiveScene().name, _introScene, StringComparison.InvariantCultureIgnoreCase))
          {
            yield return Game.LoadNextLevelAsync();
          }
          else
          {
            if (SuperLuckyRecordManager.Instance != null)
            {
              SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool("Intro_Finished", true, this);
            }

            GameHook.Instance.LoadScene("Chapter01_Hub_Skyworld", GameHook.LoadType.Start);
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
      _subtitleLocalizeComponent.SetTerm(subtitle);
      _subtitleOn = true;
    }

    /// <summary>
    /// Works in two phases on each frame. While no subtitle is on, it waits for StartFrame; while
    /// one is on, it waits for EndFrame, then clears the text and advances. Example: entries 10–40
    /// and 50–80 show the first at frame 10, clear it at 40 and show the second at 50. If frames
    /// jump past both bounds, the entry still appears until the next frame event clears it.
    /// </summary>
    public void OnFrameReady(VideoPlayer source, long frameIdx)
    {
      SubtitleEntry currSub = GetCurrentSubtitle();
      if (currSub == null)
      {
        return;
      }

      if (!_subtitleOn)
      {
        if (frameIdx >= currSub.StartFrame)
        {
          SetSubtitle(currSub.StringToDisplay);
        }
      }
      else
      {
        if (frameIdx >= currSub.EndFrame)
        {
          ClearSubtitle();
          _currentSubtitleIndex++;
        }
      }
    }

    private void OnVideoPrepared(VideoPlayer source)
    {
      _isPreparing = false;
    }

    private void OnVideoError(VideoPlayer source, string message)
    {
      DebugMelbetix.LogError("Failed to prepare video with error: " + message);
      _isPreparing = false;
    }

    public void DoSequence()
    {
      // Activated first, because Unity cannot start a coroutine on an inactive object. Videos take
      // precedence over sprites.
      gameObject.SetActive(true);

      if (_sequenceRoutine != null)
      {
        StopCoroutine(_sequenceRoutine);
      }

      if (_videosToShowWithSubtitles.Count > 0)
      {
        _sequenceRoutine = StartCoroutine(DoVideoSequence());
      }
      else if (_spritesToShow.Count > 0)
      {
        _sequenceRoutine = StartCoroutine(DoSpriteSequence());
      }
    }

    public void EndSequence(Action onComplete)
    {
      gameObject.SetActive(true);
      StartCoroutine(ActionFadeRoutine(onComplete));
    }

    private void Awake()
    {
      if (_isInstance)
      {
        Instance = this;
      }
    }

    private void Start()
    {
      if (_isInstance)
      {
        // The shared instance survives scene loads and waits inactive until DoSequence or
        // EndSequence activates it.
        DontDestroyOnLoad(gameObject);
        gameObject.SetActive(false);
      }

      if (_doSequenceOnStart)
      {
        if (_videosToShowWithSubtitles.Count > 0)
        {
          _sequenceRoutine = StartCoroutine(DoVideoSequence());
        }
        else if (_spritesToShow.Count > 0)
        {
          _sequenceRoutine = StartCoroutine(DoSpriteSequence());
        }
      }

      Game.EnsureSetup();
    }
  }
}
