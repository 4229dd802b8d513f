/*
 * Recomputes the attached camera's orthographic size from the screen size on every GUI pass, in
 * edit mode as well as play mode.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Camera
{
	[ExecuteInEditMode]
	public class OrthographicSizer : MonoBehaviour
	{
		private UnityEngine.Camera _camera;

		private void Start()
		{
			_camera = GetComponent<UnityEngine.Camera>();
		}

		private void OnGUI()
		{
			float aspectRatio = Screen.width / (float) Screen.height;
			
			// Height divided by aspect equals height squared over width: 1080 high by 1920 wide
			// gives 1080 / 1.777… = 607.5.
			_camera.orthographicSize = Screen.height / aspectRatio;
		}
	}
}
