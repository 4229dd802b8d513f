using System.Collections.Generic;
using Melbetix.Events;
using Melbetix.SuperLucky.Input;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    // A UIList whose one list object (the picker button) scrolls through a longer vertical list of choices, one step
    // at a time with the UI up/down actions (or DoInput from a click), unless something holds ListNavigationLock (a
    // key being rebound); subclasses fill ListChoices, show the window of labels in UpdateLabels (colouring them with
    // the list's SetColor/SelectedColor) and bloop the arrow of the direction. Forward clicks the picker button, as
    // UIList clicks its selected object.
    public abstract class UIScrollList : UIList
    {
        public List<string> ListChoices = new List<string>();
        public int ScrollListSelectionIndex;
        public float ScrollRepeatDelay = 0.25f;

        private float _nextScroll;

        public new void Start()
        {
            base.Start();
            UpdateLabels(0);
        }

        protected virtual void Update()
        {
            if (UIInputManager.Forward.WasPressed && SelectionIndex >= 0 && SelectionIndex < ListObjects.Count && ListObjects[SelectionIndex] != null)
            {
                ListObjects[SelectionIndex].transform.SendEvent(new UIClickEvent(ListObjects[SelectionIndex]));
            }
            float y = UIInputManager.Up.IsPressed ? 1f : (UIInputManager.Down.IsPressed ? -1f : 0f);
            if (y == 0f)
            {
                _nextScroll = 0f;
                return;
            }
            if (Time.unscaledTime >= _nextScroll)
            {
                _nextScroll = Time.unscaledTime + ScrollRepeatDelay;
                DoInput(0f, y);
            }
        }

        // A step through the list: up (y > 0) goes to the previous choice, down to the next.
        public new void DoInput(float x, float y)
        {
            if (ListNavigationLock != null && ListNavigationLock.CheckLocks())
            {
                return;
            }
            int delta = y > 0f ? -1 : (y < 0f ? 1 : 0);
            int index = Mathf.Clamp(ScrollListSelectionIndex + delta, 0, Mathf.Max(0, ListChoices.Count - 1));
            if (delta == 0 || index == ScrollListSelectionIndex)
            {
                return;
            }
            BloopArrow(-delta);
            SetSelection(index);
        }

        public override void SetSelection(int index)
        {
            if (index < 0)
            {
                return;
            }
            UpdateLabels(index - ScrollListSelectionIndex);
        }

        protected abstract void BloopArrow(int delta);

        protected abstract void UpdateLabels(int selectionDelta);
    }
}
