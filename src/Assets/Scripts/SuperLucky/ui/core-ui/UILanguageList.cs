/*
 * A scrollable list of supported languages that feeds the selected language code to a picker
 * button. OnEnable fills ListChoices with the supported languages, plus a parallel list converted
 * to language codes, selects the current language and draws the labels. UpdateLabels clamps the
 * selection and passes its code to the picker. It then fills the labels around the selection, each
 * in its language's own font and name. Arrow clicks scroll by one entry, and picker clicks redraw
 * the list.
 */
using System.Collections.Generic;
using I2.Loc;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Input;
using Melbetix.Unity.Debug;
using TMPro;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    public class UILanguageList : UIScrollList, IMouseClickable
    {
        const int _numEdgeFieldsToShowOnEachSide = 2;
        const string _arrowBloopTrigger = "Bloop"; // This must match the anim state;  (format: ANIMSTATE_TRIGGER)

        [SerializeField]
        private List<string> _allLanguageCodes;

        [SerializeField]
        private List<TextMeshPro> _visibleLabels;

        [SerializeField]
        private Animator _upArrow;

        [SerializeField]
        private Animator _downArrow;

        [SerializeField]
        private float _scrollCooldown;

        [SerializeField]
        private UISwapLanguageOnClick _activePickerButton;

        private GameObject mousedOverGO;
        
        void Start()
        {
            // First, do whatever the base class does.
            base.Start();

            _upArrow.gameObject.AddComponent<MouseCollider>().SetClickReceiver(this.gameObject); ;
            _downArrow.gameObject.AddComponent<MouseCollider>().SetClickReceiver(this.gameObject);
        }

        public void OnClicked(UnityEngine.Vector3 mousePosition)
        {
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

        protected void OnEnable()
        {
            // Refresh the list needed.
            ListChoices = GameConfiguration.GetSupportedLanguages();

            _allLanguageCodes = GameConfiguration.GetSupportedLanguages();

            // Convert all these to language codes.
            for (int loop = 0; loop < _allLanguageCodes.Count; loop++)
            {
                _allLanguageCodes[loop] = LocalizationManager.GetLanguageCode(_allLanguageCodes[loop]);
            }
            
            // If the current code isn't in the list, IndexOf returns -1, which the clamp in
            // UpdateLabels turns into 0.
            ScrollListSelectionIndex = _allLanguageCodes.IndexOf(LocalizationManager.CurrentLanguageCode);

            UpdateLabels(0);

            if(_activePickerButton != null)
            {
                _activePickerButton.Events.RegisterEventHandler<UIClickEvent>((e) => { UpdateLabels(0); });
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
            // For example, with 8 languages a -1 change at selection 0 stays at 0, and a +1 change
            // at 7 stays at 7.
            ScrollListSelectionIndex = Mathf.Clamp(ScrollListSelectionIndex + selectionDelta, 0, _allLanguageCodes.Count - 1);

            if(_activePickerButton != null)
            {
                _activePickerButton.LanguageCode = _allLanguageCodes[ScrollListSelectionIndex];
            }

            for (int i = 0; i < _visibleLabels.Count; i++)
            {
                // The same reverse mapping as the key-binding list: label i shows the entry at
                // selection + 2 - i.
                int dataIndex = ScrollListSelectionIndex + _numEdgeFieldsToShowOnEachSide - i;
                bool outOfRange = (dataIndex < 0 || dataIndex > ListChoices.Count - 1);

                _visibleLabels[i].text = string.Empty;

                if (!outOfRange)
                {
                    // The row's language code is looked up as a term, and its translation at that
                    // row's language index gives the name shown.
                    TermData languageTerm = LocalizationManager.GetTermData(_allLanguageCodes[dataIndex]);

                    int index = 0;
                    // This is the index of the row's language in the source that holds the font
                    // term. It picks both the font and the text, so each name is drawn in its own
                    // language's font.
                    index = LocalizationManager.GetSourceContaining(LocalizationManager.FontTerm, true).GetLanguageIndex(ListChoices[dataIndex], true);

                    TermData fontTerm = LocalizationManager.GetTermData(LocalizationManager.FontTerm);
                    string assetName = string.Empty;

                    if (fontTerm != null)
                    {
                        assetName = fontTerm.GetTranslation(index);
                    }
                    else
                    {
                        DebugMelbetix.LogError("Font term not found in Localization Spreadsheet: " + LocalizationManager.FontTerm);
                    }

                    // The font is only replaced when an asset is found. Otherwise the label keeps
                    // the font it already had.
                    TMP_FontAsset asset = LocalizationManager.FindAsset(assetName) as TMP_FontAsset;
                    if(asset != null)
                    {
                        _visibleLabels[i].font = asset;
                    }

                    if (languageTerm != null)
                    {
                        _visibleLabels[i].text = languageTerm.Languages[index];
                    }
                    else
                    {
                        DebugMelbetix.LogError("LanguageCode term not found");
                    }
                }
            }

            SetColor(0, SelectedColor, UnselectedColor, false, true);
        }
    }
}
