/*
 * Provides two modal dialogs, a yes/no one and a confirm-only one; each is created from a prefab
 * on first use, kept across scene loads and reused afterwards. Showing a dialog positions the
 * optional dialogue camera, sets the localized texts, wires both buttons to handlers that run the
 * caller's callback and then close, selects the first button and scales the dialog in.
 * CloseDialogue scales it out and, after the same duration in unscaled time, removes the input
 * listener and deactivates it. A static camera offset and render texture can be set beforehand to
 * redirect where the dialog renders.
 */
using I2.Loc;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Input;
using Melbetix.Unity.Debug;
using System;
using TMPro;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    using Camera = UnityEngine.Camera;
    public class UiDialogueBox : MonoBehaviour
    {
        /// <summary>
        /// Used for both the scale tween and the delayed deactivation, so the object turns off as
        /// the shrink ends.
        /// </summary>
        const float DisplayDuration = 0.25f;
        const string DialougeBoxYesNoPrefabPath = "UI/UiDialogueBoxYesNo";
        const string DialougeBoxConfirmPrefabPath = "UI/UiDialogueBoxConfirm";

        /// <summary>
        /// One shared instance per kind; a new ShowDialogue on an open dialog of the same kind
        /// overwrites its texts and callbacks.
        /// </summary>
        static UiDialogueBox _uiDialogYesNoInstance = null;
        static UiDialogueBox _uiDialogConfirmInstance = null;

        [SerializeField]
        private UiDialogueBoxButton _confirmButton;
        [SerializeField]
        private UiDialogueBoxButton _cancelButton;

        [SerializeField]
        private bool _allowBackAsCancel = false;

        // Optional components
        [SerializeField]
        private TextMeshPro _descriptionText;
        [SerializeField]
        private Canvas      _dialogueCanvas = null;
        [SerializeField]
        private Localize    _localize = null;

        System.Action _onConfirmClickedCb;
        System.Action _onCancelClickedCb;

        /// <summary>
        /// Captured in Awake before any tween runs, and used as the base for the show and close
        /// tweens.
        /// </summary>
        Vector3 _initialScale = Vector3.zero;
        UIList _buttonList = null;
        /// <summary>
        /// Set on show and cleared only after the close delay has passed, so IsDialogueActive still
        /// reports true while the dialog shrinks.
        /// </summary>
        bool _isActive = false;

        void Awake()
        {
            _buttonList = GetComponent<UIList>();
            _initialScale = transform.localScale;

            if (_dialogueCamera != null)
            {
                if (_dialogueCanvas != null)
                {
                    _dialogueCanvas.worldCamera = _dialogueCamera;
                }
                // Static, so one origin is shared by every dialog instance. Showing a dialog
                // offsets the camera from this origin rather than from its current position, so
                // repeated shows do not add up offsets.
                _origCameraPosition = _dialogueCamera.gameObject.transform.localPosition;
            }
        }

        // Overrides that can be put in update logic to position the UI in world space
        static Vector3? _overrideCameraOffset = null;
        static RenderTexture _overrideCameraRT = null;

        /// <summary>
        /// The nullable offset marks whether overrides are set, and a second call is refused until
        /// RevertOverride clears them. They take effect only at the next show, which is when they
        /// are read.
        /// </summary>
        static public void SetCameraOverride(Vector3 camOffset, RenderTexture camRT)
        {
            if(_overrideCameraOffset != null)
            {
                DebugMelbetix.LogError("UIDialogBox already has overrides set, ignoring");
                return;
            }

            _overrideCameraOffset = camOffset;

            _overrideCameraRT = camRT;
        }
        static public void RevertOverride()
        {
            if (_overrideCameraOffset == null)
            {
                DebugMelbetix.LogError("UIDialogBox does not have any overrides set, ignoring");
                return;
            }

            _overrideCameraOffset = null;
            _overrideCameraRT = null;
        }

        [SerializeField]
        private Camera _dialogueCamera = null;
        static private Vector3 _origCameraPosition = Vector3.zero;

        void Update()
        {
            // Only the dialog that holds input focus reacts, and only when back-as-cancel is
            // allowed; Start, Menu and Back all cancel.
            if(!GlobalInputManager.HasFocus(this))
            {
                return;
            }

            if (_allowBackAsCancel)
            {
                if (GlobalInputManager.StartButton.WasPressed
                        || GlobalInputManager.Menu.WasPressed
                        || UIInputManager.Back.WasPressed)
                {
                    OnCancelClicked();
                }
            }
        }

        void ShowDialogue_Internal(string description, string confirmText, string cancelText, Action onConfirmClicked, Action onCancelClicked)
        {
            if(_dialogueCamera != null)
            {
                if(_overrideCameraOffset != null)
                {
                    // Example: with origin (0, 0, -10) and offset (100, 0, 0), the camera moves to
                    // (100, 0, -10) and renders into the override texture. Without overrides it
                    // returns to the origin and renders to the screen.
                    _dialogueCamera.transform.localPosition = _origCameraPosition + _overrideCameraOffset.Value;
                    _dialogueCamera.targetTexture = _overrideCameraRT;
                }
                else
                {
                    _dialogueCamera.transform.localPosition = _origCameraPosition;
                    _dialogueCamera.targetTexture = null;
                }
            }

            if(_descriptionText != null)
            {
                _localize.SetTerm(description);
            }

            if(_confirmButton != null)
            {
                // Each button calls this dialog's own handler, which runs the stored caller
                // callback and then closes.
                _confirmButton.Init(confirmText, OnConfirmClicked);
            }

            if(_cancelButton != null)
            {
                _cancelButton.Init(cancelText, OnCancelClicked);
            }

            _onConfirmClickedCb = onConfirmClicked;
            _onCancelClickedCb = onCancelClicked;

            if (_buttonList != null)
            {
                // The first button is selected and the list is registered for input; CloseDialogue
                // removes it again.
                _buttonList.SetSelection(0);
                GlobalInputManager.AddListener(_buttonList);
            }

            ScaleTo.PlayTween(this.transform, _initialScale, 1, 2, DisplayDuration, true, true, true);
            this.gameObject.SetActive(true);
            _isActive = true;
        }

        public void CloseDialogue()
        {
            ScaleTo.PlayTween(this.transform, _initialScale, 0.01f, 2, DisplayDuration, false, true, true);
            HelperFunctions.DelayActionUnscaled(this, () =>
            {
                if (_buttonList != null)
                {
                    GlobalInputManager.RemoveListener(_buttonList);
                }

                gameObject.SetActive(false);
                _isActive = false;
            }, DisplayDuration);
        }

        /// <summary>
        /// The caller's callback runs before the close tween starts; with a null callback the
        /// dialog just closes.
        /// </summary>
        void OnConfirmClicked()
        {
            if (_onConfirmClickedCb != null)
            {
                _onConfirmClickedCb();
            }
            CloseDialogue();
        }

        void OnCancelClicked()
        {
            if (_onCancelClickedCb != null)
            {
                _onCancelClickedCb();
            }
            CloseDialogue();
        }

        static public void ShowDialogue(string description, string confirmText, string cancelText, Action onConfirmClicked = null, Action onCancelClicked = null)
        {
            if (_uiDialogYesNoInstance == null)
            {
                _uiDialogYesNoInstance = CreateDialogFromPath(DialougeBoxYesNoPrefabPath);
            }

            if (_uiDialogYesNoInstance != null)
            {
                _uiDialogYesNoInstance.ShowDialogue_Internal(description, confirmText, cancelText, onConfirmClicked, onCancelClicked);
            }
            else
            {
                DebugMelbetix.LogError(string.Format("Unable to load Dialoge Box Prefab at location<{0}>", DialougeBoxYesNoPrefabPath));
            }
        }

        static public void ShowDialogue(string description, string confirmText, Action onConfirmClicked = null)
        {
            if (_uiDialogConfirmInstance == null)
            {
                _uiDialogConfirmInstance = CreateDialogFromPath(DialougeBoxConfirmPrefabPath);
            }

            if (_uiDialogConfirmInstance != null)
            {
                // The confirm-only dialog gets no cancel text or callback, so cancelling with Back
                // only closes it.
                _uiDialogConfirmInstance.ShowDialogue_Internal(description, confirmText, null, onConfirmClicked, null);
            }
            else
            {
                DebugMelbetix.LogError(string.Format("Unable to load Dialoge Box Prefab at location<{0}>", DialougeBoxConfirmPrefabPath));
            }
        }

        /// <summary>
        /// Returns null when the prefab fails to load or has no UiDialogueBox in it; the caller
        /// then logs an error, and the next show tries to create it again.
        /// </summary>
        static UiDialogueBox CreateDialogFromPath(string prefabPath)
        {
            GameObject obj = GameDB.CreatePrefab(prefabPath, Vector3.zero);
            if(obj != null)
            {
                GameObject.DontDestroyOnLoad(obj);
                return obj.GetComponentInChildren<UiDialogueBox>();
            }

            return null;
        }

        static public bool IsDialogueActive()
        {
            if((_uiDialogYesNoInstance != null && _uiDialogYesNoInstance._isActive) 
                || (_uiDialogConfirmInstance != null && _uiDialogConfirmInstance._isActive))
            {
                return true;
            }

            return false;
        }
    }
}
