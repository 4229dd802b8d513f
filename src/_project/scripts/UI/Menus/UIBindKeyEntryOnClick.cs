/*
 * Drives rebinding of one key-binding entry in a menu list. A click starts InControl listening to
 * replace bindingToReplace, locks list navigation and shows a prompt. OnBindingFound filters the
 * candidates, and OnBindingAdded or OnBindingRejected end the session by releasing the lock and
 * restoring the entry's displayed name.
 */
using Melbetix.SuperLucky.Input;
using TMPro;
using InControl;
using I2.Loc;
using Melbetix.SuperLucky.Records;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    public class UIBindKeyEntryOnClick : UIButton
    {
        [SerializeField]
        private TextMeshPro _label;

        [HideInInspector]
        public UIKeyBindingList.KeyBindingEntry KeyBinding;

        public BindingSource bindingToReplace;

        public UIKeyBindingList BindingList;

        public bool IsListening = false;

        const string _pressNewKeyLocTerm = "keybind_press_new_key";
        protected override void OnClick()
        {
            // A click while already listening only runs the base handler, so listening is not
            // restarted and the lock is not added twice.
            if(!IsListening)
            {
                KeyBinding.Action.ListenForBindingReplacing(bindingToReplace);
                IsListening = true;
                BindingList.ListNavigationLock.AddLock(this);
                string searchPrompt;
                LocalizationManager.TryGetTermTranslation(_pressNewKeyLocTerm, out searchPrompt);
                string keyBindingName;
                LocalizationManager.TryGetTermTranslation(KeyBinding.LocTerm, out keyBindingName);
                // The prompt is the translated press-key term, a space, then the translated name
                // of the action being rebound.
                BindingList.SetCurrentBindingEntryDisplayName(searchPrompt + " " + keyBindingName);
            }

            base.OnClick();
        }

        public bool OnBindingFound(PlayerAction arg1, BindingSource arg2)
        {
            {
                KeyBindingSource keySource = (arg2 as KeyBindingSource);
                if (keySource != null)
                {
                    // Any Alt key as the binding's first key is refused by returning false.
                    if (keySource.Control.Get(0) == InControl.Key.Alt
                        || keySource.Control.Get(0) == InControl.Key.LeftAlt
                        || keySource.Control.Get(0) == InControl.Key.RightAlt
                        || keySource.Control.Get(0) == InControl.Key.AltGr)
                    {
                        return false;
                    }
                }
            }

            // Candidates for other actions are refused. For this entry's action, listening stops
            // and returning true accepts the binding.
            if (arg1 == KeyBinding.Action)
            {
                arg1.StopListeningForBinding();
                return true;
            }

            return false;
        }

        public void OnBindingAdded(PlayerAction arg1, BindingSource arg2)
        {
            if (arg1 == KeyBinding.Action)
            {
                // The new binding becomes both the stored value and the binding the next rebind
                // replaces. After that the display name is rebuilt and the bindings are saved.
                KeyBinding.BindingValue = arg2.Name;
                KeyBinding.bindingToReplace = arg2;
                KeyBinding.BuildDisplayName();
                IsListening = false;
                BindingList.ListNavigationLock.RemoveLock(this);
                BindingList.SetCurrentBindingEntryDisplayName(KeyBinding.DisplayName);
                GlobalInputManager.SaveBindings();
            }
        }

        public void OnBindingRejected(PlayerAction arg1, BindingSource arg2, BindingSourceRejectionType arg3)
        {
            // Rejection clears the listening state and the lock for any action, not only for this
            // entry's action.
            IsListening = false;
            BindingList.ListNavigationLock.RemoveLock(this);
            KeyBinding.BuildDisplayName();
            BindingList.SetCurrentBindingEntryDisplayName(KeyBinding.DisplayName);
        }
    }
}
