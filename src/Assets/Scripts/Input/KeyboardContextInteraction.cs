/*
 * Shows the first keyboard or mouse binding of a named player or UI action as localized text in a
 * TextMeshPro label, optionally wrapped in brackets. The action is resolved by name, player
 * actions first and UI actions second, on enable, on every BindingsLoadedEvent, and on each
 * LateUpdate while it is unresolved. After that, LateUpdate rewrites the text when the action's
 * bindings change, or reapplies the cached text when the transform has changed.
 */
using I2.Loc;
using InControl;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Events;
using TMPro;
using UnityEngine;

namespace Melbetix.SuperLucky.Input
{
    using Game = global::Game;
    public class KeyboardContextInteraction : MonoBehaviour
    {
        public string InputAction;
        public TMP_Text TextMesh;
        public bool FormatKeyWithBrackets;

        /// <summary>
        /// Cached so LateUpdate can reapply it without a new lookup; keeps its previous value when
        /// the action has no keyboard or mouse binding.
        /// </summary>
        string _bindingText;
        PlayerAction _playerAction;
        
        void Awake()
        {
            GlobalEvents.Node.RegisterEventHandler<GlobalInputManager.BindingsLoadedEvent>(OnBindingsLoaded);
        }

        void OnBindingsLoaded(GlobalInputManager.BindingsLoadedEvent obj)
        {
            ForceRefresh();
        }

        public void SetTextMeshToBindingText()
        {
            if (TextMesh != null)
            {
                TextMesh.SetText(_bindingText);
            }
        }

        void SetFont()
        {
            if (TextMesh != null)
            {
                // Picks the font for the current language by indexing the font term's per-language
                // entries with the current language's position in the language list.
                TextMesh.font = LocalizationManager.FindAsset(LocalizationManager.GetTermData(LocalizationManager.FontTerm).Languages[LocalizationManager.GetAllLanguages().IndexOf(LocalizationManager.CurrentLanguage)]) as TMPro.TMP_FontAsset;
            }
        }

        void SetBindingText()
        {
            if (_playerAction != null)
            {
                foreach (BindingSource bindingSource in _playerAction.Bindings)
                {
                    // Only the first keyboard or mouse binding is shown; other binding types are
                    // skipped.
                    if (bindingSource.BindingSourceType == BindingSourceType.KeyBindingSource || bindingSource.BindingSourceType == BindingSourceType.MouseBindingSource)
                    {
                        string keyText = LocalizationManager.GetTranslationForMouseKeyboardBinding(bindingSource);
                        _bindingText = FormatKeyWithBrackets ? string.Format("[{0}]", keyText) : keyText;
                        SetTextMeshToBindingText();
                        SetFont();
                        break;
                    }
                }
            }
        }

        void SetPlayerAction()
        {
            Game.EnsureSetup();

            _playerAction = PlayerInputManager.PlayerActions.GetPlayerActionByName(InputAction);
            if (_playerAction == null)
            {
                _playerAction = UIInputManager.UIActions.GetPlayerActionByName(InputAction);
            }
            
            if (_playerAction == null)
            {
                // Logged on each failed attempt, and LateUpdate retries every frame while the
                // action stays unresolved.
                DebugMelbetix.LogErrorFormat("DID NOT FIND PLAYER ACTION {0}",
                    this.InputAction);
            }
        }

        void OnEnable()
        {
            ForceRefresh();
        }

        void ForceRefresh()
        {
            SetPlayerAction();
            SetBindingText();
        }

        void LateUpdate()
        {
            if (_playerAction == null)
            {
                SetPlayerAction();
            }
            else if (_playerAction.HasChanged)
            {
                SetBindingText();
            }
            else if (transform.hasChanged)
            {
                SetTextMeshToBindingText();
            }
        }
    }
}
