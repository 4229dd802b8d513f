using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Achievements;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.DownloadableContent;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.Storage;
using Melbetix.SuperLucky.StatTracking;
using Melbetix.SuperLucky.Ui;
using Melbetix.SuperLucky.Utilities;
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

//Summary: Responsible for handling the deliniation between UIs, displaying text, and root components of the Title Screen.
namespace Melbetix.SuperLucky.UserManagement {
	using Game = global::Game;
	public class TitleScreen : MonoBehaviour {
		//Used to signal to the title screen to activate and deactivate the BonusContentUi.
		public class BonusContentSelectedEvent { }

		//Sent by the savedeletionpopup to the title screen so it will reset.
		public class SaveDeleted { }

		//Sent by the UiDialogueBox to the Title Screen to cancel any overridden states when UI's are closed with keyboard input.
		public class CancelOverrideStateEvent { }

		//Determines what UI elements are presented and what user input is expected.
		private enum UserInitState {
			None,
			WaitingForUser, //Awaiting user login.
			WaitingForStorage, //Awaiting storage to init.
			WaitingForActiveDevice, //Awaiting an sign in with an active device.
			Ready //Finished loading.
		}

		/// <summary>
		/// Each value except Invalid is cast to an int and used as an index into _menuLists, so the
		/// list order set in the inspector must match this declaration order. Invalid is -1 so it
		/// can never index the list, and UpdateUiState checks for it before indexing.
		/// </summary>
		private enum VisibleUiState {
			NoProfile,  //New users
			NewProfile, //Existing users with no save
			ExistingProfile, //Existing users with a save, standard state.
			NeedControllerInput, //If we're not able to get a default controller on user login, we'll need controller input to determine the player's active device.
			Invalid = -1
		}

		private const float BloopOutDuration = 0.2f;
		private const float BloopInDuration = 0.25f;

		public const string SceneName = "TitleScreen";

		[Tooltip("How long to wait before initializing")]
		[SerializeField]
		private float _initialStartDelay = 0.5f;

		// User Interface
		[SerializeField]
		private GameObject _button;

		[SerializeField]
		private List<GameObject> _menuLists;
		[SerializeField]
		private TextMeshProUGUI _loadingText;
		[SerializeField]
		private GameObject _loadingSpinner;

		[SerializeField]
		private CameraFadeController _fadeController;

		// // User Content
		[SerializeField]
		private TextMeshProUGUI _userNameText;
		[SerializeField]
		private TextMeshProUGUI _debugText;
		[SerializeField]
		private GameObject Logo;

		// Signed out text
		[SerializeField]
		private string _signedOutDescriptionLoc = "XR_profilechanged"; //"Your profile has been changed and the game must now restart";
		[SerializeField]
		private string _confirmLoc = "generic_confirm"; //"CONFIRM";

		private float _spawnTime;
		private IUserManager _userManager;

		// local state tracking
		private VisibleUiState _visibleUiState = VisibleUiState.Invalid;
		
		//Used to determine a change from no user signed in to a login.
		private bool _wasUserValid;
		private UserInitState _userInitState = UserInitState.None;
		private Vector3 _textScale = Vector3.one;

		//How the title screen OVERRIDES the currently visible state and forces a different one to be visible.
		private VisibleUiState _overrideVisibleUiState = VisibleUiState.Invalid;

		/// <summary>
		/// Set in Awake. UserStateManager reads it to tell whether the title screen is loaded.
		/// </summary>
		public static TitleScreen Instance { get; private set; }
		
		public static bool UserWasSignedOut = false;

		void Awake() {
			Instance = this;
			Game.EnsureSetup();
		}

		void Start() {
			ApplicationEvents.Node.RegisterEventHandler<PrimaryUserStateChangedEvent>( OnPrimaryUserStateChanged );
			ApplicationEvents.Node.RegisterEventHandler<UserSignInCanceled>( OnUserSignInCanceled );
			ApplicationEvents.Node.RegisterEventHandler<SaveDeleted>( OnSaveDeleted );
			ApplicationEvents.Node.RegisterEventHandler<CancelOverrideStateEvent>( OnCancelOverrideState );

			Initialize();
		}

		/// <summary>
		/// Called from Start and again after a save is deleted. It resets state and hides every
		/// menu list but registers no event handlers, so running it again adds no duplicate
		/// handlers.
		/// </summary>
		void Initialize() {
			_visibleUiState = VisibleUiState.Invalid;
			_userInitState = UserInitState.None;
			_spawnTime = Time.time;

			_userManager = TypeRegistry.Resolve<IUserManager>();
			
			//Make all ui elements not be viewable before the UI is even initialized.
			for( int i = 0; i < _menuLists.Count; ++i ) {
				_menuLists[i].SetActive( false );
			}

			// hide username name
			if( _userNameText != null ) {
				_userNameText.text = string.Empty;
			}

			StartCoroutine( InitializeCoroutine() );
		}

		/// <summary>
		/// The camera is disabled here and re-enabled in OnDestroy.
		/// </summary>
		IEnumerator InitializeCoroutine() {
			if( CameraMotor.Instance != null ) {
				CameraMotor.Instance.gameObject.SetActive( false );
			}

			if( _fadeController != null ) {
				_fadeController.FadeIn(0.75f, 0, true);
			}
		
			if( _userNameText != null ) {
				// Captured before any tween runs, and every later ScaleTo tween uses it as the
				// target scale.
				_textScale = _userNameText.transform.localScale;
			}

			//Wait a little bit to show the UI even if load is fast
			yield return new WaitForSecondsRealtime( _initialStartDelay );

			// A user who is already logged in skips the login step and goes straight to loading
			// storage.
			var primaryUser = _userManager.GetPrimaryUser();
			if( primaryUser != null && primaryUser.GetState() == UserState.LoggedIn ) {
				ChangeUserInitState( UserInitState.WaitingForStorage );
				StartCoroutine( LoadStorageRoutine() );
				yield break;
			}
			
			//When we're signed out post playing the game, we need to show a dialogue indicating the profile is signed out.
			if( UserWasSignedOut == true ) {
				UiDialogueBox.ShowDialogue( _signedOutDescriptionLoc, _confirmLoc, null );

				//Process to make title UI visible.
				ChangeUiState( VisibleUiState.NoProfile );

				//Reset this flag
				UserWasSignedOut = false;
				
				RefreshUserNameText();
				
				yield break;
			}

			// When a silent login starts, it completes later and is picked up in Update or in
			// OnPrimaryUserStateChanged. Otherwise None is set, which may still be redirected to
			// WaitingForActiveDevice.
			if( _userManager.TrySilentUserLogin() ) {
				ChangeUserInitState( UserInitState.WaitingForUser );
			}
			else {
				ChangeUserInitState( UserInitState.None );
			}

			// Shows the no-profile UI unless a silent login is pending or a state was already
			// chosen.
			if( _userInitState != UserInitState.WaitingForUser && _visibleUiState == VisibleUiState.Invalid ) {
				ChangeUiState( VisibleUiState.NoProfile );
			}
		}

		void OnDestroy() {
			if( CameraMotor.Instance != null ) {
				CameraMotor.Instance.gameObject.SetActive( true );
			}

			ApplicationEvents.RemoveEventHandler<PrimaryUserStateChangedEvent>( OnPrimaryUserStateChanged );
			ApplicationEvents.RemoveEventHandler<UserSignInCanceled>( OnUserSignInCanceled );
			ApplicationEvents.RemoveEventHandler<SaveDeleted>( OnSaveDeleted );
			ApplicationEvents.RemoveEventHandler<CancelOverrideStateEvent>( OnCancelOverrideState );
		}

		void ChangeUserInitState( UserInitState state ) {
			_userInitState = state;

			// Ready and None are the only states that can be redirected. When a bound device is
			// required and none is current, the state becomes WaitingForActiveDevice and the
			// controller prompt is forced over the normal UI.
			if( _userInitState == UserInitState.Ready || _userInitState == UserInitState.None ) {
				//If not waiting, check if required device
				if( _userManager.IsBoundDeviceRequired() && _userManager.GetCurrentDevice() == null ) {
					_userInitState = UserInitState.WaitingForActiveDevice;
					SetOverrideUiState( VisibleUiState.NeedControllerInput );
				}
			}

			// This is checked after the redirect above, so entitlements are refreshed only when
			// Ready actually sticks.
			if( _userInitState == UserInitState.Ready ) {
				//Reserialize our entitlements on our load in case we've purchased something and need that information before we enter gameplay again.
				DownloadableContentStateManager.Instance.RefreshEntitlements();
			}
		}

		//Handles updating what UI should be visible to us next.
		void ChangeUiState( VisibleUiState newVisibleUiState ) {
			// While an override is showing, the requested state is only stored and not animated.
			// SetOverrideUiState(Invalid) later animates from the override list into this stored
			// state.
			if ( _overrideVisibleUiState != VisibleUiState.Invalid ) {
				//This just caches the state that will be made visible when the override state is set to invalid
				_visibleUiState = newVisibleUiState;
				return;
			}

			UpdateUiState( _visibleUiState, newVisibleUiState );
			_visibleUiState = newVisibleUiState;
		}

		//Handles the process of an override that will not only stop processing for the main UI element to be visible,
		//but will show whichever UI is assigned to the OverrideState.
		void SetOverrideUiState( VisibleUiState overrideState ) {
			// Invalid clears the override. In every branch the list being left is the one
			// currently on screen, which is the override list whenever one is set.
			if( overrideState == VisibleUiState.Invalid ) {
				//From the old override state into the visible state.
				UpdateUiState( _overrideVisibleUiState, _visibleUiState );
			} else if( _overrideVisibleUiState == VisibleUiState.Invalid ) {
				//from the visible state into the override state.
				UpdateUiState( _visibleUiState, overrideState );
			} else {
				UpdateUiState( _overrideVisibleUiState, overrideState );
			}

			_overrideVisibleUiState = overrideState;
		}

		void UpdateUiState( VisibleUiState previousState, VisibleUiState newState ) {
			// Passing the same state in and out does nothing, so repeating a state does not replay
			// the tweens.
			if(	newState != previousState ) {
				//Bloop out the old UI list.
				if( previousState != VisibleUiState.Invalid && _menuLists[(int)previousState].activeSelf ) {
					// The old list shrinks over BloopOutDuration and is deactivated only after
					// that time, so it stays visible while it animates out.
					ScaleTo.PlayTween( _menuLists[(int)previousState].transform, _textScale, 0.01f, 1.00f, BloopOutDuration, false, true, true );
					StartCoroutine( DeactivateMenuListItem( (int)previousState, BloopOutDuration ) );
				}
				//Animate entry if we are not moving to an invalid state
				if( newState != VisibleUiState.Invalid ) {
					// The new list appears after BloopOutDuration, once the old list has finished
					// shrinking. The delay applies even when no list was visible before.
					HelperFunctions.DelayAction(this,
						() => {
							ScaleTo.PlayTween( _menuLists[(int)newState].transform, _textScale, 1.00f, 2.00f, BloopInDuration, true, true, true );
							_menuLists[(int)newState].SetActive( true );
						}
						, BloopOutDuration
					);
				}
			}
		}

		IEnumerator DeactivateMenuListItem( int idx, float delay ) {
			yield return new WaitForSecondsRealtime( delay );
			_menuLists[idx].SetActive( false );
		}

		/// <summary>
		/// Storage and then records are each polled once per frame until they leave Initializing. A
		/// failure at either stage leaves the init state at WaitingForStorage and only shows the
		/// failure text.
		/// </summary>
		IEnumerator LoadStorageRoutine() {
			//Complete all of the section around this comment before letting the player continue
			var storageManager = TypeRegistry.Resolve<IStorageManager>();

			storageManager.Initialize();

			while( storageManager.GetState() == InitializationState.Initializing ) {
				yield return null;
			}

			if( storageManager.GetState() == InitializationState.Initialized ) {
				SuperLuckyRecordManager.Instance.Initialize();

				while( SuperLuckyRecordManager.GetState() == InitializationState.Initializing ) {
					yield return null;
				}

				if( SuperLuckyRecordManager.GetState() == InitializationState.Initialized ) {
					var userStatsManager = TypeRegistry.Resolve<IUserStatsManager>();
					if( userStatsManager != null ) {
						yield return FetchStat( userStatsManager, "DistanceBurrowed", SuperLuckyRecordManager.Instance.ProfileStats.DistanceBurrowed );
						yield return FetchStat( userStatsManager, "HeroStatCoinsCollected", SuperLuckyRecordManager.Instance.ProfileStats.LifetimeCoins );
					}
					
					DownloadableContentStateManager.Instance.Initialize();
	
					// Ready is set before the UI state is chosen. A missing bound device can
					// therefore put the controller prompt up as an override, and the profile UI
					// chosen below is only stored until that override is cleared.
					ChangeUserInitState( UserInitState.Ready );
					CheckForRegionCompletion();

					//Check if the user has skipped the intro before displaying the correct UI state.
					if ( SuperLuckyRecordManager.Instance.GlobalBlackboard.IsBoolTrue( "Intro_Finished" )) {
						ChangeUiState( VisibleUiState.ExistingProfile );
					}
					else {
						ChangeUiState( VisibleUiState.NewProfile );
					}

					RefreshUserNameText();
				}
				else {
					if( _loadingText != null ) {
						_loadingText.text = "Failed to load save file!";
					}
				}
			}
			else {
				if( _loadingText != null ) {
					_loadingText.text = "Failed to load save file!";
				}
			}
		}

		IEnumerator FetchStat( IUserStatsManager manager, string statName, RecordStatManager.Stat stat ) {
			yield return null;
		}

		void CheckForRegionCompletion() {
			var achievementHandler = TypeRegistry.Resolve<IAchievementHandler>();
			// Without a registered achievement handler, region progress is not reported at all.
			if( achievementHandler == null ) {
				return;
			}

			var regionAchievementMapping = HubDoorsManager.RegionsMappedToAchievements;
			foreach( var kvp in regionAchievementMapping ) {
				var regionName = kvp.Key;
				var regionAchievement = kvp.Value;
				var regionProgress = HubDoorsManager.CalculateProgressCompletedInRegion( regionName );

				achievementHandler.UpdateAchievementProgress( AchievementTable.AchievementIdToString( regionAchievement ), regionProgress );
			}
		}

		// Username display
		// update label
		void RefreshUserNameText() {
			if( _userNameText == null ) {
				return;
			}
			// clear state
			IUser user = _userManager.GetPrimaryUser();
			// Without a logged-in user the label is blanked and no tween plays.
			if( user == null || user.GetState() != UserState.LoggedIn ) {
				_userNameText.text = null;
				return;
			}

			// update label
			_userNameText.text = user.GetDisplayName();

			ScaleTo.PlayTween( _userNameText.transform, _textScale, 0.01f, 2.00f, BloopInDuration, true, true, true );
		}

		void OnPrimaryUserStateChanged( PrimaryUserStateChangedEvent e ) {
			//Save file is wiped when the player logs out. forcing them to start from scratch
			//Which should be the behavior for the moment.
			if( SuperLuckyRecordManager.Instance != null ) {
				// Records are unloaded on every primary user change, including a new login, before
				// storage is loaded again below.
				SuperLuckyRecordManager.Instance.Unload();
			}

			if( e.User == null || e.User.GetState() != UserState.LoggedIn ) {
				ChangeUiState( VisibleUiState.NoProfile );
				ChangeUserInitState( UserInitState.None );

				RefreshUserNameText();
			}
			else {
				StartCoroutine( LoadStorageRoutine() );
			}
		}

		void OnUserSignInCanceled( UserSignInCanceled e ) {
			// The mismatch is only logged. The state is forced back to WaitingForUser either way.
			if( _userInitState != UserInitState.WaitingForUser ) {
				DebugMelbetix.LogErrorFormat("TitleScreen::OnUserSignInCanceled -- Possible error encountered when user sign in is canceled. TitleScreen state is set to {0} when it should be {1}", _userInitState, UserInitState.WaitingForUser );
			}

			ChangeUserInitState( UserInitState.WaitingForUser );
			ChangeUiState( VisibleUiState.NoProfile );
			RefreshUserNameText();
		}

		void OnSaveDeleted( SaveDeleted e ) {
			//Slightly hacky, but this causes us to reupdate the button states and remove the most recent button to mimic a new state.
			SuperLuckyRecordManager.Instance.SaveFileJustWiped = true;
			
			Initialize();
		}

		void OnCancelOverrideState( CancelOverrideStateEvent obj ) {
			SetOverrideUiState( VisibleUiState.Invalid );
		}

		void UpdateDebugText() {
			if( _debugText == null ) {
				return;
			}
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat( "Title Screen State: {0}\n", _userInitState );
			if( _userManager != null ) {
				if( _userManager.GetPrimaryUser() != null ) {
					IUser user = _userManager.GetPrimaryUser();
					sb.AppendFormat( "Display name: {0}\nID: {1}\nState: {2}\n", user.GetDisplayName(), user.GetId(), user.GetState() );
				}
				else {
					sb.AppendLine( "No active user." );
				}
			}

			sb.AppendFormat( "Storage state: {0}\n", SuperLuckyRecordManager.GetState() );

			_debugText.text = sb.ToString();
		}

		void Update() {
			// Nothing runs until the same start delay used by InitializeCoroutine has passed since
			// Initialize. This check uses scaled Time.time, while the coroutine waits in real
			// time.
			if( Time.time < _spawnTime + _initialStartDelay ) {
				return;
			}

			UpdateDebugText();

			switch(_userInitState) {
				case UserInitState.None:
					break;
				case UserInitState.WaitingForUser: // waiting for user to log in
					if( _userManager.GetPrimaryUser() != null &&
						_userManager.GetPrimaryUser().GetState() == UserState.LoggedIn ) {
						// Only the state changes here. Storage loading is started by
						// InitializeCoroutine or OnPrimaryUserStateChanged, not by this branch.
						ChangeUserInitState( UserInitState.WaitingForStorage );
					}
					break;
				case UserInitState.WaitingForStorage: // waiting for storage, nothing else to do
					break;
				case UserInitState.Ready: // ready to go
					break;
				case UserInitState.WaitingForActiveDevice:
					// Polled every frame until one of the two success results comes back. Any
					// other result keeps waiting.
					DetermineCurrentDeviceResult currentDeviceResult = _userManager.DetermineCurrentDevice();
					if( currentDeviceResult == DetermineCurrentDeviceResult.Succeeded ) {
						//Determined the active device without requiring loss of user state. We're all loaded now.
						ChangeUserInitState( UserInitState.Ready );
						
						//Delay to make the transition seems smoothers
						HelperFunctions.DelayAction( this,
							() => {
								SetOverrideUiState( VisibleUiState.Invalid );
                            }
							, 0.5f);
					} else if( currentDeviceResult == DetermineCurrentDeviceResult.Succeeded_UserChanged ) {
						//We had to log out and log back in to get the user with the device active.
						//Set us back to waiting for this process to replay since we're in a slightly different state.
						ChangeUserInitState( UserInitState.WaitingForUser );
						
						//Delay to make the transition seems smoothers
						HelperFunctions.DelayAction( this,
							() => {
								SetOverrideUiState( VisibleUiState.Invalid );
							}
							, 0.5f );

						// After a user change, login is requested again and the flow restarts from
						// WaitingForUser.
						if( _userManager != null ) {
							_userManager.RequestUserLogin();
						}
					}
					break;
			}
		}
	}
}
