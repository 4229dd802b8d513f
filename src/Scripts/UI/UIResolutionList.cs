/*
 * Scroll list of screen resolutions that shows a window of labels around the selected entry.
 * OnEnable builds the list from Screen.resolutions, strips refresh rates, drops duplicate labels,
 * selects the entry matching the current graphics settings and fills the labels. UpdateLabels also
 * passes the centred resolution to the picker button. Mouse clicks on the arrows are turned into
 * the same up and down input as keyboard or pad navigation.
 */
namespace Melbetix.SuperLucky.Ui
{
	using System.Collections.Generic;
    using Input;
    using TMPro;
    using Melbetix.Unity.Debug;
	using Melbetix.Unity.Utility;
	using UnityEngine;

	public class UIResolutionList : UIScrollList, IMouseClickable
    {
        #region Private
        /// <summary>
        /// Label i shows the entry at the selection index plus this value minus i. With five labels
        /// and selection 3, the labels show entries 5, 4, 3, 2 and 1, so the middle label holds the
        /// selection.
        /// </summary>
        private const int _numEdgeFieldsToShowOnEachSide = 2;
        private const string _arrowBloopTrigger = "Bloop";

        private Resolution[] _allResolutions;
		/// <summary>
		/// Set by the arrows' MouseCollider enter and exit callbacks and read on click to pick the
		/// scroll direction.
		/// </summary>
		private GameObject mousedOverGO;
		#endregion Private

		#region Exposed
		[SerializeField]
        private List<TextMeshPro> _visibleLabels;
        [SerializeField]
        private Animator _upArrow;
        [SerializeField]
        private Animator _downArrow;
		[SerializeField]
		private UISetResolutionOnClick _activePickerButton;
		#endregion Exposed

		#region Properties
		private List<Resolution> _allResolutionsList = new List<Resolution>();
        #endregion Properties

        #region Unity lifecycle
		public void Start()
		{
			// call super start first, or else all invoked methods inside of Start() in the super are all null refs
			base.Start();
            // Each arrow forwards its mouse events to this object, which is how OnClicked and the
            // enter and exit handlers below receive them.
            _upArrow.gameObject.AddComponent<MouseCollider>().SetClickReceiver(gameObject);
            _downArrow.gameObject.AddComponent<MouseCollider>().SetClickReceiver(gameObject);
		}


        #endregion Unity lifecycle

	    public void OnClicked(Vector3 mousePosition)
	    {
		    // A click with nothing hovered does nothing. Any hovered object other than the up
		    // arrow scrolls down.
		    if (mousedOverGO)
		    {
                if (mousedOverGO == _upArrow.gameObject)
			        DoInput(0, 1); // fake up/ navigation
		        else
			        DoInput(0, -1); // fake down/ navigation
		    }
	    }

	    public void OnMouseEntered(GameObject enteredObj)
	    {
		    mousedOverGO = enteredObj;
	    }

	    public void OnMouseExited(GameObject exitedObj)
	    {
            mousedOverGO = null;
	    }

		#region private methods
		protected void OnEnable()
        {
            this._allResolutions = Screen.resolutions;
            _allResolutionsList = new List<Resolution>(_allResolutions);

            for (int i = 0; i < _allResolutionsList.Count; i++)
            {
                Resolution cur = _allResolutionsList[i];
                string trimmedCur = cur.ToString();
                // remove stuff like: @ 120hz
                int atSymbol = trimmedCur.IndexOf("@", System.StringComparison.Ordinal);
                // Cuts the text just before the space that precedes "@", so "1920 x 1080 @ 60Hz"
                // becomes "1920 x 1080". Without "@", IndexOf returns -1 and the whole text is
                // kept.
                trimmedCur = trimmedCur.Substring(0, atSymbol > 1 ? atSymbol-1 : trimmedCur.Length);
                // Resolutions that differ only in refresh rate share a label, so only the first
                // one is kept. After a removal, i steps back because the next element shifts into
                // slot i.
                if (this.ListChoices.Contains(trimmedCur))
                {
                    _allResolutionsList.RemoveAt(i);
                    i--;
                }
                else
                {
                    this.ListChoices.Add(trimmedCur);
                }
            }
            SetStartSelection();
            UpdateLabels(0);

            if (_activePickerButton != null)
            {
                _activePickerButton.Events.RegisterEventHandler<UIClickEvent>(e => UpdateLabels(0));
            }
        }

        private void SetStartSelection()
        {
            // the only time we'll be starting with the last one in the list is if we're not
            // matching an existing resolution in the list, which will be caused by a change
            // from either windowed mode to a screen size that's not present on our machine
            ScrollListSelectionIndex = (_allResolutionsList.Count - 1);

            if (GraphicsSettings.Instance == null)
            {
                return;
            }
            GraphicsSettings.SResolution res = GraphicsSettings.Instance.Resolution;
            for (int i = 0; i < _allResolutionsList.Count; i++)
            {
                Resolution cur = _allResolutionsList[i];
                if (cur.width == res.Width && cur.height == res.Height)
                {
                    ScrollListSelectionIndex = i;
                    break;
                }
            }
        }

        protected override void BloopArrow(int delta)
        {
            if (delta < 0)
            {
                _downArrow.SetTrigger(_arrowBloopTrigger);
            }
            else
            {
                _upArrow.SetTrigger(_arrowBloopTrigger);
            }
        }

        protected override void UpdateLabels(int selectionDelta)
        {
            // Clamped so arrow input can't move the selection outside the resolution list.
            ScrollListSelectionIndex = Mathf.Clamp(ScrollListSelectionIndex + selectionDelta, 0, _allResolutionsList.Count-1);

            for (int i = 0; i < _visibleLabels.Count; i++)
            {
                int indexToUse = ScrollListSelectionIndex + _numEdgeFieldsToShowOnEachSide - i;
                // An index outside either list leaves its label blank, which happens near the ends
                // of the list.
                bool pastList = indexToUse < 0 || indexToUse > ListChoices.Count - 1 || indexToUse > _allResolutionsList.Count - 1;
                _visibleLabels[i].text = string.Empty;
                if (!pastList)
                {
                    _visibleLabels[i].text = ListChoices[indexToUse];
                    // Only the middle label, at index Count / 2, updates the picker button, so the
                    // button holds the resolution under the selection.
                    if (_activePickerButton != null && i == _visibleLabels.Count/2)
                    {
                        _activePickerButton.SResolution = new GraphicsSettings.SResolution(_allResolutionsList[indexToUse]);
                    }
                }
            }
        }
        #endregion
    }
}
