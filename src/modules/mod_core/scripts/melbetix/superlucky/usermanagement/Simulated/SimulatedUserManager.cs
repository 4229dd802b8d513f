/*
 * A user manager for simulated testing. It starts with a logged-out primary user and a pending
 * "Set New User" request that offers user_a and user_b. Choosing a different id retires the old
 * user by setting it to None and replaces it with a new logged-in user, then sends
 * PrimaryUserStateChangedEvent; the request is opened again after every answer. State changes from
 * the current primary user are passed on as the same event, while those from retired users are
 * dropped.
 */
using InControl;
using Melbetix.SuperLucky.Global;
using static Melbetix.SuperLucky.Global.SimulatedRequests;

namespace Melbetix.SuperLucky.UserManagement.Simulated {
    public class SimulatedUserManager : IUserManager {
        private SimulatedUser _primaryUser;
        /// <summary>
        /// The pending user-selection request, replaced each time it is answered.
        /// </summary>
        private PendingRequest _activeRequest;

        public SimulatedUserManager(string userName = "Profile 1", string userId = "profile_1") {
            _primaryUser = new SimulatedUser(this, userName, userId, UserState.LoggedOut);
            CreateUserRequest();
        }
        public IUser GetPrimaryUser() => _primaryUser;

        private void CreateUserRequest() {
            // The old request is cancelled before a new one is created, so only one selection
            // request stays live.
            if (_activeRequest != null) {
                _activeRequest.Cancel();
            }
            
            _activeRequest = SimulatedRequests.CreateRequest("Set New User", (string userID) => SetNewUser(userID), new[] {
                "user_a",
                "user_b"
            });
        }
        
        public void RequestUserLogin() {
            if (_primaryUser == null) {
                CreateUserRequest();
            }
        }

        public bool TrySilentUserLogin()
        {
            return false;
        }

        private void SetNewUser(string userID) {
            // Example: with primary "profile_1", choosing "user_a" replaces it with a user whose
            // name and id are both "user_a". Choosing the id that is already primary changes
            // nothing but reopens the request.
            if (_primaryUser != null && _primaryUser.GetId() != userID) {
                // The old user is still primary at this point, so its SetState call triggers
                // NotifyUserStateChanged and an event for the old user fires before the event for
                // the new one.
                _primaryUser.SetState(UserState.None);
                // Starting LoggedIn makes the new user open a logout request right away.
                var newUser = new SimulatedUser(this, userID, userID, UserState.LoggedIn);
                _primaryUser = newUser;
                ApplicationEvents.Node.SendEvent(new PrimaryUserStateChangedEvent(newUser));
            }
            // Runs on every answer, including a repeat of the current id, so selection stays
            // available.
            CreateUserRequest();
        }

        public void NotifyUserStateChanged(SimulatedUser user) {
            // Notifications from users that have already been replaced are ignored.
            if (user == _primaryUser) {
                ApplicationEvents.Node.SendEvent(new PrimaryUserStateChangedEvent(user));
            }
        }

        public InputDevice GetCurrentDevice() => null;

        public bool IsBoundDeviceRequired() => false;

        public DetermineCurrentDeviceResult DetermineCurrentDevice() => DetermineCurrentDeviceResult.Succeeded;

        public void CheckIfUserActuallyChanged() {}
        public void ForceSignOutUser() {}
    }
}
