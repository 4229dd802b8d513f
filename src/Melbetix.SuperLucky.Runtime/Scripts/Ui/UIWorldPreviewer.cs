/*
 * Stages how a world preview should look and applies it in one step. The Set methods only store a
 * pending material, sprite, localization term and custom locked object. ChangePreview then copies
 * these onto the meshes, image, locked objects and localizer, so callers must call it after
 * staging. StartAnimation fires an animator trigger, and can route through the default state first
 * by triggering it and retrying after a half-second realtime delay. When the start flag is set,
 * Start fills the preview from the current region hub level.
 */
using I2.Loc;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Input;
using Melbetix.SuperLucky.Storage;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Melbetix.SuperLucky.Ui
{
    public class UIWorldPreviewer : MonoBehaviour
    {
        /// <summary>
        /// Pending values staged by the setters and applied by ChangePreview; they are not cleared
        /// afterwards, so a later ChangePreview applies them again.
        /// </summary>
        private Sprite _nextPreviewSprite = null;
        private Material _nextPreviewMaterial = null;
        private Material _nextPreviewTitleMaterial = null;
        private string _nextPreviewTextTerm = null;

        [Header("Set to Current World")]
        [SerializeField]
        private bool _setToCurrentWorldOnStart = false;
        [SerializeField]
        private Localize _currentWorldLocalizer = null;

        [Header("FrontEnd")]
        [SerializeField]
        private Image _frontEndPreview = null;

        [Header("Material / Mesh")]
        [SerializeField]
        private MeshRenderer _previewMesh = null;
        [SerializeField]
        private MeshRenderer _previewTitleMesh = null;
        [SerializeField]
        private GameObject _worldLockedObject = null;
        private GameObject _worldLockedObjectCustom = null;

        [Header("Animation")]
        [SerializeField]
        private Animator _animator = null;

        [SerializeField]
        private bool _requireTransitionToDefault = false;

        public bool ShowPreviewLocked = false;

        /// <summary>
        /// The custom locked object replaced by SetPreviewLockedCustom, kept so that ChangePreview
        /// can deactivate it once.
        /// </summary>
        private GameObject _previousCustomLockedImage = null;

        private const float DefaultTransitionTime = 0.5f;

        [SerializeField]
        private string _animatorAction = string.Empty;
        [SerializeField]
        private string _defaultAnimatorAction = "Action_Default";

        /// <summary>
        /// Starts true so the first StartAnimation triggers directly; only StartAnimation changes
        /// it, and it only sets it to false.
        /// </summary>
        private bool _inBaseState = true;

        public void Start()
        {            
            if (_setToCurrentWorldOnStart)
            {
                var mgr = TypeRegistry.Resolve<IWorldMapManager>();
                LevelInfo info = mgr.GetCurrentRegionHubLevelInfo();
                if (info != null)
                {
                    // Passing false hides the title text when the current language is English.
                    SetPreviewText(info, false);
                    SetPreviewMaterial(info);
                    ChangePreview();

                    StartAnimation(false);
                }
            }
        }

        private Coroutine _queuedStartAnimationCoroutine;
        /// <summary>
        /// Waits in realtime, so a zero time scale does not stall it. It then clears the handle and
        /// retries with skipDefault true, which bypasses the default-state branch.
        /// </summary>
        IEnumerator QueueStartAnimation()
        {
            yield return new WaitForSecondsRealtime(DefaultTransitionTime);
            _queuedStartAnimationCoroutine = null;

            StartAnimation(true);
        }
        public void StartAnimation(bool skipDefault = false)
        {
            if (_animator == null) { return; }

            // The detour to the default state happens only when the preview has left its base
            // state, the caller did not skip it, and the inspector requires it.
            if (!_inBaseState && (!skipDefault && _requireTransitionToDefault))
            {
                // A repeat call while a start is queued restarts the half-second wait instead of
                // triggering the default state again.
                if (_queuedStartAnimationCoroutine != null)
                {
                    StopCoroutine(_queuedStartAnimationCoroutine);
                }
                else //not currently in queue, go into default
                {
                    ChangeToDefault();
                }

                _queuedStartAnimationCoroutine = StartCoroutine(QueueStartAnimation());
                return;
            }

            _inBaseState = false;
            _animator.SetTrigger(_animatorAction);
        }

        public void ChangeToDefault()
        {
            if (_animator == null) { return; }
            // When a start is queued, the default trigger was already set at the moment it was
            // queued, so cancelling the queued start is enough and no second trigger fires.
            if (_queuedStartAnimationCoroutine != null)
            {
                StopCoroutine(_queuedStartAnimationCoroutine);
                _queuedStartAnimationCoroutine = null;
                return;
            }
            _animator.SetTrigger(_defaultAnimatorAction);
        }

        public void SetPreviewText(LevelInfo worldLevelInfo, bool showEnglish = true)
        {
            if (worldLevelInfo == null || string.IsNullOrEmpty(worldLevelInfo.LocalizationKey) || _currentWorldLocalizer == null) { return; }
            string lang = LocalizationManager.CurrentLanguage;

            // Example: with CurrentLanguage "English" and showEnglish false, IndexOf finds a
            // match, the term becomes empty and ChangePreview hides the localizer. Any other
            // language, or showEnglish true, keeps the level's key.
            if (showEnglish || (lang.IndexOf("english", System.StringComparison.CurrentCultureIgnoreCase) == -1))
            {
                _nextPreviewTextTerm = worldLevelInfo.LocalizationKey;
            }
            else
            {
                _nextPreviewTextTerm = string.Empty;
            }
        }
        
        public void SetPreviewMaterial(LevelInfo worldLevelInfo)
        {
            if (worldLevelInfo == null) { return; }
            // A null material on the level leaves the previously staged material in place.
            if (worldLevelInfo.MenuPreviewMaterial != null)
            {
                _nextPreviewMaterial = worldLevelInfo.MenuPreviewMaterial;
            }
            if (worldLevelInfo.MenuPreviewTitleMaterial != null)
            {
                _nextPreviewTitleMaterial = worldLevelInfo.MenuPreviewTitleMaterial;
            }

        }

        public void SetFrontEndPreviewSprite(Sprite sprite)
        {
            _nextPreviewSprite = sprite;
        }

        /// <summary>
        /// Passing the current object does nothing, so it is not recorded as previous and then
        /// hidden.
        /// </summary>
        public void SetPreviewLockedCustom(GameObject customLockedImage)
        {
            //no change
            if (customLockedImage == _worldLockedObjectCustom) { return; }

            _previousCustomLockedImage = _worldLockedObjectCustom;
            _worldLockedObjectCustom = customLockedImage;
        }

        public void ChangePreview()
        {            
            if (_previewMesh != null)
            {
                // Pending values are assigned even when null, so an unstaged material or sprite
                // clears the field.
                _previewMesh.material = _nextPreviewMaterial;
            }
            if (_previewTitleMesh != null)
            {
                _previewTitleMesh.material = _nextPreviewTitleMaterial;
            }
            if (_frontEndPreview != null)
            {
                _frontEndPreview.sprite = _nextPreviewSprite;
            }

            if (_previousCustomLockedImage != null)
            {
                _previousCustomLockedImage.SetActive(false);
                _previousCustomLockedImage = null;
            }

            // The custom locked object takes priority: when it is set, it is shown and the default
            // locked object is hidden; otherwise the default is shown.
            if (ShowPreviewLocked)
            {
                //Enable the locked version of the world object
                if (_worldLockedObjectCustom != null)
                {
                    _worldLockedObjectCustom.SetActive(true);

                    if (_worldLockedObject != null)
                    {
                        _worldLockedObject.SetActive(false);
                    }
                }
                else if (_worldLockedObject != null)
                {
                    _worldLockedObject.SetActive(true);
                }

            }
            else
            {
                //Make sure both the default and custom locked versions are off
                if (_worldLockedObjectCustom != null)
                {
                    _worldLockedObjectCustom.SetActive(false);
                }

                if (_worldLockedObject != null)
                {
                    _worldLockedObject.SetActive(false);
                }
            }

            // An empty or null term hides the localizer object rather than showing an empty title.
            if (_currentWorldLocalizer != null)
            {
                if (!string.IsNullOrEmpty(_nextPreviewTextTerm))
                {
                    _currentWorldLocalizer.gameObject.SetActive(true);
                    _currentWorldLocalizer.Term = _nextPreviewTextTerm;
                }
                else
                {
                    _currentWorldLocalizer.gameObject.SetActive(false);
                }
            }
        }
       
    }
}
