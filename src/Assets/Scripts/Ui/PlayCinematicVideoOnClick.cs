/*
 * Plays the referenced component's video on click; with no reference set, clicks do nothing.
 */
namespace Melbetix.SuperLucky.Ui
{
	using UnityEngine;

	public class PlayCinematicVideoOnClick : UIButton
	{
		[SerializeField] private PlayCinematicVideo _playCinematicVideo;

		protected override void OnClick()
		{
			if (_playCinematicVideo != null)
			{
				_playCinematicVideo.PlayVideo();
			}
		}
	}
}
