/*
 * Plays the configured cinematic video at the lifecycle point picked in the inspector; Undefined
 * mode plays only when PlayVideo is called directly.
 */
namespace Melbetix.SuperLucky.Ui
{
	using UnityEngine;

	public class PlayCinematicVideo : MonoBehaviour
	{
		private enum ActivationMode
		{
			Undefined,	// Do-nothing state
			OnAwake, // do during Awake phase
			OnEnable, // do when activated
			OnStart, // do during Start phase
		}

		[SerializeField] private CinematicVideoType _videoType;
		[SerializeField] private ActivationMode _mode;

		private void Awake()
		{
			if (_mode == ActivationMode.OnAwake)
			{
				PlayVideo();
			}
		}

		private void Start()
		{
			if (_mode == ActivationMode.OnStart)
			{
				PlayVideo();
			}
		}

		/// <summary>
		/// Unlike Awake and Start, OnEnable runs on every re-enable, so this mode can replay the
		/// video.
		/// </summary>
		private void OnEnable()
		{
			if (_mode == ActivationMode.OnEnable)
			{
				PlayVideo();
			}
		}

		public void PlayVideo()
		{
			CinematicVideo.Play(_videoType);
		}
	}
}
