/*
 * A scrollable list of keyboard and mouse bindings for the player and global action sets, with a
 * picker button that rebinds the selected entry. Each UpdateLabels call rebuilds the entries from
 * the action sets and clamps the selection. It gives the selected entry to the picker and fills
 * the visible labels around the selection. Nothing is rebuilt while the picker is listening for
 * input, and SetSelection passes -1 then. OnEnable points three action sets' listen options at the
 * picker's callbacks and refreshes after picker clicks. Clicks on the arrow objects scroll by one.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using InControl;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Input;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Debug;
using TMPro;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    public class UIKeyBindingList : UIScrollList, IMouseClickable
    {
        /// <summary>
        /// The number of labels shown on each side of the selected entry. With five labels the
        /// selection sits in the middle one.
        /// </summary>
        const int _numEdgeFieldsToShowOnEachSide = 2;
        const string _arrowBloopTrigger = "Bloop"; // This must match the anim state;  (format: ANIMSTATE_TRIGGER)

        /// <summary>
        /// Only mouse bindings on these controls can appear in the list. Other mouse bindings on an
        /// action are passed over.
        /// </summary>
        static readonly InControl.Mouse[] AllowedMouseRebindings = new InControl.Mouse[]
        {
            InControl.Mouse.LeftButton,
            InControl.Mouse.RightButton,
            InControl.Mouse.MiddleButton,
            InControl.Mouse.PositiveScrollWheel,
            InControl.Mouse.NegativeScrollWheel,
            InControl.Mouse.Button4,
            InControl.Mouse.Button5,
            InControl.Mouse.Button6,
            InControl.Mouse.Button7,
            InControl.Mouse.Button8,
            InControl.Mouse.Button9,
        };

        /// <summary>
        /// A value type that AddBindingsToList fills in as a local copy, including the
        /// BuildDisplayName call, before it is added to the list.
        /// </summary>
        public struct KeyBindingEntry
        {
            public PlayerAction Action;
            public BindingSource bindingToReplace;
            public string ActionName;
            public string DisplayName;
            public string BindingValue;
            public string LocTerm;
            public string BindingLocTerm;
            public void BuildDisplayName()
            {
                string nameLocalized;
                LocalizationManager.TryGetTermTranslation(LocTerm, out nameLocalized);

                string bindingLocalized = LocalizationManager.GetTranslationForMouseKeyboardBinding(bindingToReplace);

                // The display text takes the form "<localized action name> : <localized binding>".
                DisplayName = nameLocalized + " : " + bindingLocalized;
            }
        }

        [SerializeField]
        private List<KeyBindingEntry> _allBindings = new List<KeyBindingEntry>();

        [SerializeField]
        private List<TextMeshPro> _visibleLabels;

        [SerializeField]
        private Animator _upArrow;

        [SerializeField]
        private Animator _downArrow;

        [SerializeField]
        private float _scrollCooldown;

        [SerializeField]
        private UIBindKeyEntryOnClick _activePickerButton;

        private bool _isRemapping;

        private GameObject mousedOverGO;
        
        void Start()
        {
            // First, do whatever the base class does.
            base.Start();

            // Arrow clicks are routed to this object's OnClicked, which checks the object set by
            // OnMouseEntered.
            _upArrow.gameObject.AddComponent<MouseCollider>().SetClickReceiver(this.gameObject); ;
            _downArrow.gameObject.AddComponent<MouseCollider>().SetClickReceiver(this.gameObject);
        }

        public void OnClicked(UnityEngine.Vector3 mousePosition)
        {
            // Any hovered object other than the up arrow scrolls down.
            if (mousedOverGO)
            {
                if (mousedOverGO == _upArrow.gameObject)
                {
                    DoInput(0.0f, 1.0f);
                }
                else
                {
                    DoInput(0.0f, -1.0f);
                }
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


        public void SetCurrentBindingEntryDisplayName(string name)
        {
            // This picks the middle label. With five labels, (5-1)/(5/2) = 4/2 = 2, the same label
            // UpdateLabels uses for the selected entry. At least two labels are needed, because
            // with one the divisor is zero.
            int WindowIndex = (_visibleLabels.Count - 1) / (_visibleLabels.Count / 2);
            _visibleLabels[WindowIndex].text = name;
            // The font is the translation of the font term for the current language's position in
            // the language list.
            _visibleLabels[WindowIndex].font = LocalizationManager.FindAsset(LocalizationManager.GetTermData(LocalizationManager.FontTerm).Languages[(LocalizationManager.GetAllLanguages().IndexOf(LocalizationManager.CurrentLanguage))]) as TMP_FontAsset;
        }

        public override void SetSelection(int index)
        {
            // While the picker waits for a key, the selection is set to -1 instead of the
            // requested index.
            if (_activePickerButton.IsListening)
            {
                base.SetSelection(-1);
                return;
            }
            base.SetSelection(index);
        }

        private void AddBindingsToList(PlayerActionSet set, string namePrefix = "")
        {
            foreach (PlayerAction playerAction in set.Actions)
            {
                KeyBindingEntry entry = new KeyBindingEntry();

                // For each action, the first binding in its list that is a key, or an allowed
                // mouse control, is used. Actions with neither are left out.
                BindingSource bindingForEntry = null;
                string bindingTerm = string.Empty; //goes through all bindings per action and looks for mouse and keyboard bindings
                foreach (BindingSource bindingsource in playerAction.Bindings)
                {
                    if (bindingsource.BindingSourceType == BindingSourceType.MouseBindingSource)
                    {
                        MouseBindingSource mouseBinding = bindingsource as MouseBindingSource;
                        if (mouseBinding != null && Array.IndexOf(AllowedMouseRebindings, mouseBinding.Control) >= 0)
                        {
                            bindingForEntry = bindingsource;
                            bindingTerm = "mouse_" + mouseBinding.Control.ToString();
                            break;
                        }
                    }
                    else if (bindingsource.BindingSourceType == BindingSourceType.KeyBindingSource)
                    {
                        bindingForEntry = bindingsource;
                        KeyBindingSource keyBinding = bindingsource as KeyBindingSource;
                        if (keyBinding != null)
                        {
                            // The term is built from the first key of the key combination.
                            bindingTerm = "Key_" + keyBinding.Control.Get(0).ToString();
                        }
                        break;
                    }
                }
                if (bindingForEntry != null) // Only add the entry if it was a keyboard or mouse binding
                {
                    entry.Action = playerAction;
                    entry.bindingToReplace = bindingForEntry;
                    // DisplayName is set to the raw name here and then replaced by
                    // BuildDisplayName below.
                    entry.ActionName = entry.DisplayName = playerAction.Name;
                    entry.LocTerm = playerAction.LocTerm;
                    entry.BindingValue = bindingForEntry.Name;
                    entry.BindingLocTerm = bindingTerm;
                    entry.BuildDisplayName();
                    _allBindings.Add(entry);
                    // ListChoices is kept parallel to _allBindings, so the same selection index
                    // addresses both.
                    ListChoices.Add(entry.DisplayName);
                }
            }
        }

        private void ConfigureListenOptionsForActionSet(BindingListenOptions options)
        {
            // Rebinding listens only for keys and mouse buttons, and reports found, added and
            // rejected bindings to the picker button.
            options.IncludeControllers = false;
            options.IncludeKeys = true;
            options.IncludeMouseButtons = true;
            options.OnBindingFound = _activePickerButton.OnBindingFound;
            options.OnBindingAdded = _activePickerButton.OnBindingAdded;
            options.OnBindingRejected = _activePickerButton.OnBindingRejected;
            options.IncludeModifiersAsFirstClassKeys = true;
        }

        protected void OnEnable()
        {
            ScrollListSelectionIndex = 0;

            if (_activePickerButton != null)
            {
                ConfigureListenOptionsForActionSet(GlobalInputManager.GlobalActions.ListenOptions);
                ConfigureListenOptionsForActionSet(PlayerInputManager.PlayerActions.ListenOptions);
                ConfigureListenOptionsForActionSet(UIInputManager.UIActions.ListenOptions);

                // After each picker click the labels are rebuilt with no change in scroll, so a
                // new binding shows up.
                _activePickerButton.Events.RegisterEventHandler<UIClickEvent>((e) => { UpdateLabels(0); });
            }

            UpdateLabels(0);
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
            if (_activePickerButton.IsListening)
            {
                return; // We're listening for input, so don't treat this as a change
            }
            // Clearing and rebuilding on every call picks up bindings the picker has just changed.
            _allBindings.Clear();
            ListChoices.Clear();

            AddBindingsToList(PlayerInputManager.PlayerActions);
            AddBindingsToList(GlobalInputManager.GlobalActions);

            // For example, with 10 entries the selection moves from 3 to 4 on +1, and stays at 9
            // on +1 from 9.
            ScrollListSelectionIndex = Mathf.Clamp(ScrollListSelectionIndex + selectionDelta, 0, _allBindings.Count - 1);

            if (_activePickerButton != null)
            {
                _activePickerButton.KeyBinding = _allBindings[ScrollListSelectionIndex];
                _activePickerButton.bindingToReplace = _allBindings[ScrollListSelectionIndex].bindingToReplace;
            }

            for (int i = 0; i < _visibleLabels.Count; i++)
            {
                // Labels map in reverse: label 0 shows the selection +2 and label 4 shows the
                // selection -2. At selection 0 with five labels, labels 0 to 2 show entries 2, 1
                // and 0, and labels 3 and 4 stay blank.
                int dataIndex = ScrollListSelectionIndex + _numEdgeFieldsToShowOnEachSide - i;
                bool outOfRange = (dataIndex < 0 || dataIndex > ListChoices.Count - 1);

                // The label is blanked first so rows outside the list stay empty.
                _visibleLabels[i].text = string.Empty;

                if (!outOfRange)
                {
                    _visibleLabels[i].text = _allBindings[dataIndex].DisplayName;

                    _visibleLabels[i].font = LocalizationManager.FindAsset(LocalizationManager.GetTermData(LocalizationManager.FontTerm).Languages[(LocalizationManager.GetAllLanguages().IndexOf(LocalizationManager.CurrentLanguage))]) as TMP_FontAsset;
                }
            }
        }
    }
}
