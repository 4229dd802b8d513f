/*
 * Shows subtitle lines from named dialogue stacks, one line per call, and switches the HUD camera
 * to render a single layer meanwhile. Awake indexes the serialized stacks by object name.
 * UpdateSubtitle shows or advances a sequence, and EndSubtitles hides the text and restores the
 * HUD layer.
 */
using I2.Loc;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.DialogueSystem;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    public class SubtitleSequenceManager : MonoBehaviour
    {
        [SerializeField]
        private List<DialogueStack> _allSubtitles;


        private Dictionary<string, DialogueStack> _subtitleMap = new Dictionary<string, DialogueStack>();

        public static SubtitleSequenceManager Instance { get; set; }

        private int _currentSubtitleSequenceIndex;
        private string _currentSubtitleSequenceName;

        [SerializeField]
        private TextMeshProUGUI _subtitleTextField;

        [SerializeField]
        private Localize _localizer;

        private void Awake()
        {
            Instance = this;

            for (int i = 0; i < _allSubtitles.Count; ++i)
            {
                // Two stacks with the same name make Dictionary.Add throw here.
                _subtitleMap.Add(_allSubtitles[i].name, _allSubtitles[i]);
            }
        }

        public void UpdateSubtitle(string name)
        {
            gameObject.SetActive(true);

            FlatscreenHUDCamera.Instance.Camera.cullingMask = 1 << LayerMask.NameToLayer("CustsceneHUD");

            // An unknown name still activates the object and changes the culling mask, but leaves
            // the text unchanged.
            if (_subtitleMap.ContainsKey(name))
            {
                DialogueStack stack = _subtitleMap[name];

                if (string.Compare(name, _currentSubtitleSequenceName, true) != 0)
                {
                    _currentSubtitleSequenceName = name;
                    _currentSubtitleSequenceIndex = 0;
                }
                else
                {                    
                    _currentSubtitleSequenceIndex = Mathf.Min(_currentSubtitleSequenceIndex + 1, stack.Dialogues.Count - 1);
                }
                _localizer.SetTerm(stack.Dialogues[_currentSubtitleSequenceIndex].DefaultDialogueLine, LocalizationManager.FontTerm);
            }
        }

        public void EndSubtitles()
        {
            // Clearing the name means the next UpdateSubtitle starts any sequence from its first
            // line.
            _currentSubtitleSequenceIndex = 0;
            _currentSubtitleSequenceName = string.Empty;

            _subtitleTextField.text = string.Empty;
            gameObject.SetActive(false);

            FlatscreenHUDCamera.Instance.Camera.cullingMask = 1 << LayerMask.NameToLayer("HUD");
        }
    }
}
