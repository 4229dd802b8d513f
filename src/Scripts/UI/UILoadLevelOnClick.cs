/*
 * Button that loads a scene when clicked, after checking the level's unlock state through
 * UnlockableContentManager. Clicks are refused while a teleport or reload is underway or while the
 * level is locked, and a level locked for missing DLC can offer a store dialog instead. An
 * optional confirmation dialog sits between the click and OnConfirm, which fades the camera,
 * removes an enclosing pause menu and asks GameHook to load the level. Selection and entitlement
 * changes refresh the left and right world previewers with the level's info and lock state.
 */
namespace Melbetix.SuperLucky.Ui
{
    using Game = global::Game;
    using DownloadableContent;
    using Camera;
    using Global;
    using static GameHook;
    using UnityEngine;
    using Input;
    using Melbetix.Unity.Audio;
    using Records;
    using UnityEngine.SceneManagement;
    using WorldMap;
    using UnlockTracking;

	/// <summary>
	/// Loads the specified level when clicked.
	/// </summary>
	public class UILoadLevelOnClick : UIButton
    {
        [SerializeField]
        private UIList _uiList;
		/// <summary>
		/// The name of the level that should be loaded.
		/// </summary>
		[SerializeField]
        private string _levelName = "Level Name";

        /// <summary>
        /// When set, UpdateUnlockStatus replaces _levelName with the last visited hub, or with the
        /// first hub when that value is empty or locked.
        /// </summary>
        [SerializeField]
        private bool _useSavedHub;

		/// <summary>
		/// The type of the scene load.
		/// This lets the GameHook know what to do when the new scene loads in.
		/// </summary>
		[SerializeField]
        private GameHook.LoadType _loadType = GameHook.LoadType.Reload;

        [SerializeField]
        private Melbetix.SuperLucky.WorldMap.LevelMeta _worldLevelMeta;

        [SerializeField]
        private UIWorldPreviewer _rightPreviewGameObjectReference;

        [SerializeField]
        private UIWorldPreviewer _leftPreviewGameObjectReference;

        [Header("Confirmation Dialogue Box")]
        [SerializeField]
        private bool _showConfirmationDialogue;

        /// <summary>
        /// Only read when _showConfirmationDialogue is set. Without it, the dialog is skipped while
        /// a hub scene is active.
        /// </summary>
        [SerializeField]
        private bool _showConfirmationDialogueInHubs;

        [SerializeField]
        private string _descriptionLocTerm = "Menu_Warning";

        [SerializeField]
        private string _cancelLocTerm = "dialog_no";

        [SerializeField]
        private string _confirmLocTerm = "dialog_yes";

        [SerializeField]
        private float _fadeOutDelay;

        [SerializeField]
        private bool _fadeOutOnLoad = true;

        [SerializeField]
        private float _fadeOutDuration = 0.75f;

		/// <summary>
		/// Lets a click on a level locked for missing DLC open a dialog leading to the store page,
		/// instead of playing the refusal sound.
		/// </summary>
		[SerializeField]
        private bool _linkToDlcIfLocked = false;

		[SerializeField]
		private GameObject _customLockedImage;

        protected override void Start()
        {
            base.Start();

            this.Events.RegisterEventHandler<UISelectEvent>(this.OnSelectEvent);
        }

		private void Awake()
		{
			// The subscription to this static event must be paired with the removal in OnDestroy,
			// or the event keeps calling this component after it is destroyed.
			DownloadableContentStateManager.OnEntitlementsChanged += this.UpdatePreviewObject;
		}

		private void OnDestroy()
		{
			DownloadableContentStateManager.OnEntitlementsChanged -= this.UpdatePreviewObject;
		}

        void OnEnable()
        {
            // Resolves the level name early, so a saved-hub button already targets the right hub
            // before it is selected or clicked.
            this.UpdateUnlockStatus();
        }

        private void OnSelectEvent(UISelectEvent e)
        {
            // Selection events are ignored unless this button has input focus, so only the focused
            // button drives the previewers.
            if (!GlobalInputManager.HasFocus(this))
            {
                return;
            }

			if (e.Selected)
			{
                this.UpdatePreviewObject();
			}
        }

        private void UpdatePreviewObject()
        {
            UnlockableContentManager.UnlockResult unlockStatus = this.UpdateUnlockStatus();
            bool isLocked = unlockStatus.Result != UnlockableContentManager.UnlockResultType.Unlocked;
            
			this.UpdatePreviewer(this._rightPreviewGameObjectReference, isLocked);
            this.UpdatePreviewer(this._leftPreviewGameObjectReference, isLocked);
        }

        private void UpdatePreviewer(UIWorldPreviewer previewer, bool isLocked)
        {
            if (previewer == null)
            {
                return;
            }

            if (this._worldLevelMeta != null)
            {
                previewer.SetPreviewText(this._worldLevelMeta.LevelInfo, true);
                previewer.SetPreviewMaterial(this._worldLevelMeta.LevelInfo);
                previewer.SetFrontEndPreviewSprite(this._worldLevelMeta.FrontEndSprite);
            }

			// The custom locked image and the locked flag are applied even when there is no level
			// metadata.
			previewer.SetPreviewLockedCustom(this._customLockedImage);

            previewer.StartAnimation(false);
            previewer.ShowPreviewLocked = isLocked;
        }

	    private UnlockableContentManager.UnlockResult UpdateUnlockStatus()
	    {
		    // In saved-hub mode, the level name is rewritten and a newly constructed UnlockResult
		    // is returned instead of a lookup for that name. The chosen hub's unlocked status was
		    // already checked just above.
		    if (this._useSavedHub && SuperLuckyRecordManager.Instance != null)
		    {
				string lastVisitedHub = SuperLuckyRecordManager.Instance.ProfileStats.LastVisitedHub.GetValue();
				if (!string.IsNullOrEmpty(lastVisitedHub) && UnlockableContentManager.Instance
				    .GetUnlockStatus(lastVisitedHub).Result == UnlockableContentManager.UnlockResultType.Unlocked)
			    {
					this._levelName = lastVisitedHub;
				}
				else
				{
					this._levelName = "Chapter01_Hub_Skyworld";
				}

			    return new UnlockableContentManager.UnlockResult();
		    }

			return UnlockableContentManager.Instance.GetUnlockStatus(this._levelName);
	    }

        protected override void OnClick()
        {
			var unlockStatus = this.UpdateUnlockStatus();
		    // Every click recomputes the unlock status, so a saved-hub button picks up the latest
		    // visited hub.
		    if (Game.Teleporting || GameHook.ReloadingLevel || unlockStatus.Result != UnlockableContentManager.UnlockResultType.Unlocked)
			{
				// The store dialog needs all three: the flag, a DlcNotAvailable result and a
				// reason term, which becomes the dialog text. Any other refusal only plays the
				// failure sound.
				if( this._linkToDlcIfLocked && unlockStatus.Result == UnlockableContentManager.UnlockResultType.DlcNotAvailable && 
					!string.IsNullOrEmpty(unlockStatus.ReasonTerm) )
				{
					UiDialogueBox.ShowDialogue(unlockStatus.ReasonTerm, this._confirmLocTerm, _cancelLocTerm,
						OnConfirmDlc, OnCancel);
					return;
				}

                MelbetixAudio.PostEvent("UI_MODE_BUTTON_NOPE");
                return;
            }

            if (this._showConfirmationDialogue && 
                (this._showConfirmationDialogueInHubs || !GameConfiguration.IsHubScene(SceneManager.GetActiveScene().name)))
            {
                // Returns while another dialog is open, so a second one is not stacked on top of
                // it.
                if (UiDialogueBox.IsDialogueActive())
                {
                    return;
                }
                
                UiDialogueBox.ShowDialogue(this._descriptionLocTerm, this._confirmLocTerm, 
                    this._cancelLocTerm, this.OnConfirm, this.OnCancel);
            }
            else
            {
                this.OnConfirm();
            }
        }

		private void OnConfirmDlc()
		{
            // The base button's click behaviour runs only after the player confirms, not on the
            // first click.
            base.OnClick();

			var unlockableManager = UnlockableContentManager.Instance;

			unlockableManager.ShowStorePageToUnlock( this._levelName );
		}

        private void OnConfirm()
        {
            base.OnClick();

            // Looked up before the load starts, so an enclosing pause menu can be destroyed as the
            // transition begins.
            var pause = HelperFunctions.FindComponentUpwards<UIPause>(this, false);

            this.TryToFadeOutForLoad();
			TimeController.AddModifier(new GameObject(), 0.0001f, -1000);

			if (pause != null)
            {
                Destroy(pause.gameObject);
            }

			if( _uiList != null )
			{
                _uiList.enabled = false;
			}

			// Until the "Intro_Finished" flag on the global blackboard is true, a request for the
			// first hub (in any letter case) loads the intro cinematic instead. That cinematic's
			// sprite sequence sets the flag and then loads the hub itself.
			if (string.Compare(this._levelName, "Chapter01_Hub_Skyworld", System.StringComparison.OrdinalIgnoreCase) == 0 &&
			    !SuperLuckyRecordManager.Instance.GlobalBlackboard.IsBoolTrue("Intro_Finished"))
			{
				this._levelName = "LW_Intro_Cinematic";
			}

            GameHook.Instance.LoadScene(this._levelName, this._loadType);
        }

        private void OnCancel()
        {
        }

        private bool TryToFadeOutForLoad()
        {
            if (!this._fadeOutOnLoad)
            {
                return false;
            }

            // With no fade controller in the scene the load goes ahead without a fade. The return
            // value reports whether a fade started.
            var fader = FindObjectOfType<CameraFadeController>();
            if (fader == null)
            {
                return false;
            }

            fader.FadeOut(this._fadeOutDuration, this._fadeOutDelay, true);
            
            return true;
        }

        public override bool HasUnseenUnlocks()
        {
            // True when content for the level is unlocked but this object, identified by its name,
            // has not yet recorded seeing that unlock.
            return UnlockableContentManager.Instance.HasUnlockedContentFor(_levelName) && !UnlockableContentManager.Instance.HasElementSeenUnlock(gameObject.name);
        }
    }
}
