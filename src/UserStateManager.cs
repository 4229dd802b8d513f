using Melbetix.SuperLucky.Achievements;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.StatTracking;
using Melbetix.SuperLucky.Storage;
using Melbetix.SuperLucky.Ui;
using Melbetix.Unity.Config;
using UnityEngine;

namespace Melbetix.SuperLucky.UserManagement {
	using Game = global::Game;
	public class UserSignInCanceled {
	}
	//Responsible for keeping track of the current states of the player and
	//updating the game appropriately when a user logs out, is initialized, has storage failed, gets a dlc play ability, etc.
	//UserState also keeps track of GameEvents too so it can affect stats and other root components as needed.
	//All statics for tracking states should be short and simple queries for some condition is true or not.
	public class UserStateManager : MonoBehaviour {
		/// <summary>
		/// True only when a primary user exists and is LoggedIn.
		/// </summary>
		public static bool IsUserLoggedIn() {
			var userManager = TypeRegistry.Resolve<IUserManager>();
			var primaryUser = userManager.GetPrimaryUser();

			return primaryUser != null && primaryUser.GetState() == UserState.LoggedIn;
		}

		#region Unity Lifecycle
		/// <summary>
		/// A sign-out is handled here only while away from the title screen or during a level load.
		/// When the title screen is loaded and idle, its own OnPrimaryUserStateChanged handles the
		/// change.
		/// </summary>
		private void OnUserChanged( PrimaryUserStateChangedEvent e ) {
			// If we're no longer logged in then we've logged out wheter via a network log out, an xr log out, or an unexpected storage fail.
			if( e.User == null || e.User.GetState() != UserState.LoggedIn ) {
				// Enter main menu if not in menu
				if( TitleScreen.Instance == null || Game.IsLoadingLevel ) {
					if( UIScreenCostume.Instance != null ) {
						UIScreenCostume.Instance.Hide( false, true );
					}
					
					//Lock active storage immediately.
					IStorageManager storageManager = TypeRegistry.Resolve<IStorageManager>();
					if( storageManager != null ) {
						storageManager.Unload();
					}

					//Clear out all cached checkpoint data as it no longer is useful.
					CheckpointManager.Clear( null );

					//Unload our save file immediately.
					SuperLuckyRecordManager.Instance.Unload();
                   
					//Cancel loading the new level cleanly.
					GameHook.Instance.CancelLevelLoad();

					//Feed through thatour next UI boot should display the dialogue if we were the ones to call logout outside of the context
					//of quitting the application itself.
					TitleScreen.UserWasSignedOut = true;
					
					//this isn't quite what you'd expect, but as we're losing a user, this represents all the "lives" being lost in a sense.
					//This will signal the end of one playsession and the close of that group for reporting.
					var statTracker = TypeRegistry.Resolve<IStatTracker>();
					statTracker.OnAllLivesLost();
                    
					//We just popped our load screen up for profile change so we need to kick off the other half to main menu
					if( Game.IsLoadingLevel ) {
						// During a load, the loading code is told about the change instead of a
						// second load of the title screen being started.
						Game.UserChangedDuringLoading();
					}
					else {
						StartCoroutine( Game.LoadLevelAsync( TitleScreen.SceneName ) );
					}
				}
			} 
		}

		/// <summary>
		/// Registered in Awake and removed in OnDestroy, so only a live instance reacts to user
		/// changes.
		/// </summary>
		private void Awake() {
			ApplicationEvents.Node.RegisterEventHandler<PrimaryUserStateChangedEvent>( OnUserChanged );
		}

		private void OnDestroy() {
			ApplicationEvents.RemoveEventHandler<PrimaryUserStateChangedEvent>( OnUserChanged );
		}
		#endregion Unity Lifecycle
	}
}
