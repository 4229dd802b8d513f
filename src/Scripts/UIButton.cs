/*
 * A menu button that plays a click sound and reacts to mouse input and to unseen-unlock events.
 * Start registers the click and unlock handlers, adds a MouseCollider if there is none and finds
 * the enclosing UIList. Mouse clicks call OnClick only while that list has input focus. Hovering
 * with the mouse sends a select-attempt event to the list and to the button. An unseen unlock puts
 * an asterisk in front of the label, and a later click records the unlock as seen under the
 * object's name.
 */
using Melbetix.Events;
using Melbetix.SuperLucky.Input;
using Melbetix.SuperLucky.UnlockTracking;
using Melbetix.SuperLucky.UserManagement;
using Melbetix.Unity.Audio;
using TMPro;
using UnityEngine;

public class UIButton : Element, IMouseClickable
{
    public string SFXOnClick = "UI_Select";

    protected UIList _upwardsList;

    [SerializeField]
    private TextMeshPro _buttonLabel;

    /// <summary>
    /// True once the label has been marked with an asterisk; this stops the label being marked
    /// twice.
    /// </summary>
    private bool _currentlyUnseen;

    protected virtual void OnClick()
    {
        if (!string.IsNullOrEmpty(SFXOnClick))
        {
            MelbetixAudio.PostEvent(SFXOnClick);
        }
        if (_currentlyUnseen && HasUnseenUnlocks())
        {
            UnlockableContentManager.Instance.AddElementSeenUnlock(base.gameObject.name);
        }
    }

    protected virtual void OnMouseEnterAttempt()
    {
        // Ignored while the gamepad was the last device used, so hovering has no effect during
        // gamepad navigation.
        if (!PlayerInputManager.WasGamepadLastDeviceUsed && _upwardsList != null)
        {
            UISelectAttemptEvent e = new UISelectAttemptEvent(base.gameObject);
            _upwardsList.SendEvent(e);
            this.SendEvent(e);
        }
    }

    protected virtual void OnMouseExitAttempt()
    {
    }

    protected virtual void Start()
    {
        Events.RegisterEventHandler<UIClickEvent>((UIClickEvent e) =>
        {
            OnClick();
        });
        Events.RegisterEventHandler<UnlockUnseenNotifier.UnlockUnseenEvent>(OnUnlockUnseen);
        if (base.GetComponent<MouseCollider>() == null)
            base.gameObject.AddComponent<MouseCollider>();
        if (_upwardsList == null)
            _upwardsList = HelperFunctions.FindComponentUpwards<UIList>(base.gameObject);
        if (_buttonLabel == null)
            _buttonLabel = base.GetComponent<TextMeshPro>();
    }

    public void OnClicked(Vector3 mousePosition)
    {
        // A button with no enclosing list accepts clicks at any time.
        if (_upwardsList == null || GlobalInputManager.HasFocus(_upwardsList))
        {
            OnClick();
        }
    }

    public void OnMouseEntered(GameObject enteredObj)
    {
        OnMouseEnterAttempt();
    }

    public void OnMouseExited(GameObject exitedObj)
    {
        OnMouseExitAttempt();
    }

    /// <summary>
    /// Subclasses override this; the base returns false, so OnClick never records a seen unlock for
    /// a plain UIButton.
    /// </summary>
    public virtual bool HasUnseenUnlocks()
    {
        return false;
    }

    private void OnUnlockUnseen(UnlockUnseenNotifier.UnlockUnseenEvent e)
    {
        if (_currentlyUnseen)
        {
            return;
        }
        if (_buttonLabel != null)
        {
            string text = "*" + _buttonLabel.text;
            // On the title screen inside a list, the label object is replaced by a copy rather
            // than edited in place. The list swaps the old entry for the copy before the old
            // object is destroyed.
            if (TitleScreen.Instance != null && _upwardsList != null)
            {
                GameObject oldLabelObject = _buttonLabel.gameObject;
                GameObject newLabelObject = Instantiate(_buttonLabel.gameObject, _buttonLabel.gameObject.transform.parent);
                newLabelObject.name = oldLabelObject.name;
                _upwardsList.SwapListObject(oldLabelObject, newLabelObject);
                newLabelObject.GetComponent<TextMeshPro>().text = text;
                // Marks the copy as already unseen so it won't add a second asterisk; this needs
                // the label object to carry a UIButton.
                newLabelObject.GetComponent<UIButton>()._currentlyUnseen = true;
                Destroy(oldLabelObject);
            }
            else
            {
                _buttonLabel.text = text;
            }
        }
        _currentlyUnseen = true;
    }
}
