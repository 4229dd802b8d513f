using InControl;
using Melbetix.SuperLucky.Global;

namespace Melbetix.SuperLucky.UserManagement.Placeholder {
    public class PlaceholderUserManager : IUserManager {
        private PlaceholderUser _primaryUser;

        /// <summary>
        /// The primary user is not created here, so GetPrimaryUser returns null until
        /// RequestUserLogin runs.
        /// </summary>
        public PlaceholderUserManager(string userName = "Profile 1", string userId = "profile_1", UserState state = UserState.LoggedIn) {
        }
        public IUser GetPrimaryUser() => _primaryUser;

        public bool TrySilentUserLogin() {
            return false;
        }

        public void RequestUserLogin() {
            // Every call builds a new user object, so listeners get a different IUser instance
            // each time.
            _primaryUser = new PlaceholderUser("Profile 1", "profile_1", UserState.LoggedIn);
            _primaryUser.SetState(UserState.LoggedIn);
            ApplicationEvents.Node.SendEvent(new PrimaryUserStateChangedEvent(_primaryUser));
        }

        public InputDevice GetCurrentDevice() => null;

        public bool IsBoundDeviceRequired() => false;

        public DetermineCurrentDeviceResult DetermineCurrentDevice() => DetermineCurrentDeviceResult.Succeeded;

        public void CheckIfUserActuallyChanged() {}
        public void ForceSignOutUser() {}
    }
}
