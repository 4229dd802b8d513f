/*
 * Every frame, keeps the RectTransform's height and sets its width to that height times
 * GameConfiguration.ViewportAspectRatio, in edit mode too.
 */
using UnityEngine;
using Melbetix.SuperLucky.Global;

namespace Melbetix.SuperLucky.Camera
{
	[ExecuteInEditMode]
	public class RectTransformResizer : MonoBehaviour
	{
		private RectTransform _rectTransform;

		private void Start()
		{
			_rectTransform = GetComponent<RectTransform>();

			// A disabled component gets no Update calls, so the size change never runs without a
			// RectTransform.
			if (_rectTransform == null)
				enabled = false;
		}

		private void Update()
		{
			var height = _rectTransform.sizeDelta.y;

			// For example, a height of 100 with an aspect of 1.5 gives a width of 150.
			_rectTransform.sizeDelta = new Vector2(
				GameConfiguration.ViewportAspectRatio * height,
				height);
		}
	}
}
