/*
 * A selectable tile that flips a kept selected flag on each click and reports the new state
 * through a callback. It also tints its button graphic on select and deselect, so keyboard or pad
 * focus is visible.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace Melbetix.SuperLucky.Ui
{
	public class UiImageTile : MonoBehaviour, ISelectHandler, IDeselectHandler, ICancelHandler
	{
		public RawImage ContentImage;
		public Action<UiImageTile, bool> OnClickCallback = null;

		public bool ClickSelected = false;

		private Button _button = null;

		public void OnCancel(BaseEventData eventData)
        {
			UiArtGallery.Instance.OnCancel(eventData);
        }

        public void OnDeselect(BaseEventData eventData)
        {
			_button.targetGraphic.color = _button.colors.normalColor;
		}

        public void OnSelect(BaseEventData eventData)
        {
			_button.targetGraphic.color = _button.colors.highlightedColor;
		}

        private void Awake()
		{
			_button = GetComponent<Button>();
		}

		public void OnClick()
        {
			// Toggles rather than sets, so a second click deselects; the callback receives the new
			// state.
			ClickSelected = !ClickSelected;

			if (OnClickCallback != null)
				OnClickCallback.Invoke(this, ClickSelected);
        }
	}
}
