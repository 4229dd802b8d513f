/*
 * Plays a video clip, optionally with an audio event and frame-timed subtitles, and can then load
 * another level. The serialized mode picks whether Awake, Start or OnEnable starts the
 * DoVideoSequence coroutine. The coroutine wires VideoPlayer events to flags and waits for
 * preparation. It plays until the end or an error, then stops and cleans up. OnFrameReady walks
 * the subtitle list in order as frames arrive. When _disablePlayer is set, the player and HUD are
 * hidden for the video and are given back only if no level is loaded afterwards.
 */
namespace Melbetix.SuperLucky.Ui
{
	using Game = global::Game;
	using Melbetix.SuperLucky.Camera;
	using Melbetix.SuperLucky.Gameplay.Player;
	using Melbetix.Unity;
	using Melbetix.Unity.Audio;
	using I2.Loc;
	using System.Collections;
	using System.Collections.Generic;
	using TMPro;
	using UnityEngine;
	using UnityEngine.Video;
	using DebugMelbetix = Melbetix.Unity.Debug.DebugMelbetix;

	[RequireComponent(typeof(VideoPlayer))]
	public class PlayEndLevelVideo : MonoBehaviour
	{
		private enum ActivationMode
		{
			OnEnable,
			OnStart,
			OnAwake
		}

		[System.Serializable]
		private class SubtitleEntry
		{
			/// <summary>
			/// Frame numbers compared against the player's frame index: an entry is shown from
			/// StartFrame and cleared at EndFrame.
			/// </summary>
			public int StartFrame;
			public int EndFrame;
			public string StringToDisplay;
		}

		[System.Serializable]
		private class VideoClipDefinition
		{
			public VideoClip VideoToShow;
			public string AudioFileToPlay;
			public List<SubtitleEntry> Subtitles;
		}
		
		[SerializeField] private ActivationMode _mode;
		[SerializeField] private bool _disablePlayer;
		[SerializeField] private string _levelToLoad;
		[SerializeField] private VideoClipDefinition _videoClipDefinition;

		[SerializeField] private TextMeshPro _subtitleText;
		[SerializeField] private Localize _subtitleLocalizeComponent;

		private VideoPlayer _videoPlayer;
		private bool _videoPrepared;
		private bool _videoError;
		private bool _videoDone;
		private int _currentSubtitleIndex;
		private bool _subtitleOn = false;
		private uint _audioHandle = 0;

		private bool HasSubtitles()
		{
			// A null definition makes the comparison false, so it counts as having no subtitles.
			return _videoClipDefinition?.Subtitles.Count > 0;
		}

		private SubtitleEntry GetCurrentSubtitle()
		{
			if (_videoClipDefinition == null)
			{
				return null;
			}

			// Past the last entry there is nothing more to show.
			if (_currentSubtitleIndex >= _videoClipDefinition.Subtitles.Count)
			{
				return null;
			}

			return _videoClipDefinition.Subtitles[_currentSubtitleIndex];
		}

		private IEnumerator DoVideoSequence()
		{
			_videoPlayer = GetComponent<VideoPlayer>();
			_videoPlayer.playOnAwake = true;
			_videoPlayer.errorReceived += OnVideoError;
			_videoPlayer.prepareCompleted += OnVideoPrepared;
			_videoPlayer.frameReady += OnFrameReady;
			_videoPlayer.loopPointReached += OnLoopPointReached;

			if (HasSubtitles())
			{
				// Frame-ready events are only needed for subtitle timing, so they are requested
				// only when entries exist.
				_videoPlayer.sendFrameReadyEvents = true;
			}
			else
			{
				_videoPlayer.sendFrameReadyEvents = false;
			}

			if (_disablePlayer) {
				PlayerController.Instance.AddPositionLock(this);
				PlayerController.Instance.AddInputLock(this);
				PlayerController.Instance.VisualController.Hide();
				FlatscreenHUDCamera.Instance.DisableHUDCamera();
			}

			_currentSubtitleIndex = 0;
			ClearSubtitle();

			if (_videoClipDefinition.VideoToShow != null && _videoPlayer != null)
			{
				_videoPlayer.source = VideoSource.VideoClip;
				_videoPlayer.clip = _videoClipDefinition.VideoToShow;
				if (_videoPlayer.targetCamera == null)
				{
					_videoPlayer.targetCamera = CameraMotor.Instance.MyCamera;
				}
				_videoPrepared = false;
				_videoError = false;
				_videoDone = false;
				_audioHandle = 0;

				_videoPlayer.Prepare();

				// Both flags are set by the event handlers, so this waits one frame at a time
				// until preparation finishes or fails.
				while (!_videoPrepared && !_videoError)
				{
					yield return null;
				}

				// After an error the player is not prepared, so playback is skipped but cleanup
				// and the level load below still run.
				if (_videoPlayer.isPrepared)
				{
					_videoPlayer.Play();

					if (!string.IsNullOrEmpty(_videoClipDefinition.AudioFileToPlay))
					{
						_audioHandle = MelbetixAudio.PostEvent(_videoClipDefinition.AudioFileToPlay, null);
					}

					// _videoDone is set by OnLoopPointReached when the clip reaches its end.
					while (!_videoError && !_videoDone)
					{
                        yield return null;
					}
				}

				// Stops the audio event started above; the handle is still 0 if none was posted.
				MelbetixAudio.Stop(_audioHandle, 0.0f);

				_videoPlayer.Stop();

				// Reset to zero for future runs.
				_currentSubtitleIndex = 0;

				ClearSubtitle();
				if (!string.IsNullOrEmpty(_levelToLoad))
				{
					StartCoroutine(Game.LoadLevelAsync(_levelToLoad));
				}
			}

			// When a level is being loaded, the locks and the hidden HUD are left as they are.
			if (_disablePlayer && string.IsNullOrEmpty(_levelToLoad)) {
				PlayerController.Instance.RemovePositionLock(this);
				PlayerController.Instance.RemoveInputLock(this);
				PlayerController.Instance.VisualController.Show();
				FlatscreenHUDCamera.Instance.EnableHUDCamera();
			}

			yield break;
		}

		private void ClearSubtitle()
		{
			// Clearing writes the text directly, while showing a subtitle goes through the
			// Localize component's term.
			_subtitleText.SetText(string.Empty);
			_subtitleOn = false;
		}

		private void SetSubtitle(string subtitle)
		{
			_subtitleLocalizeComponent.SetTerm(subtitle);
			_subtitleOn = true;
		}

		public void OnFrameReady(VideoPlayer source, long frameIdx)
		{
			SubtitleEntry subtitle = GetCurrentSubtitle();
			if (subtitle == null)
			{
				return;
			}

			// One entry is handled at a time: with entries 10-40 and 50-80, frame 10 shows the
			// first, frame 40 clears it and moves on, and frame 50 shows the second.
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

		private void Start()
		{
			// Each lifecycle method checks the mode, so the sequence starts from just the one
			// chosen.
			if (_mode == ActivationMode.OnStart)
			{
				StartCoroutine("DoVideoSequence");
			}
		}

		private void Awake()
		{
			if (_mode == ActivationMode.OnAwake)
			{
				StartCoroutine("DoVideoSequence");
			}
		}

		private void OnEnable()
		{
			if (_mode == ActivationMode.OnEnable)
			{
				StartCoroutine("DoVideoSequence");
			}
		}
	}
}
