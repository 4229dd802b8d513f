using InControl;

namespace Melbetix.SuperLucky.UserManagement
{
    // Where a platform user is with signing in.
    public enum UserState
    {
        None,
        LoggedOut,
        LoggedIn
    }

    // What the user manager found when asked which input device the primary user holds.
    public enum DetermineCurrentDeviceResult
    {
        Succeeded,
        Succeeded_UserChanged
    }

    // A platform user: a name to show, a stable id and a sign-in state.
    public interface IUser
    {
        string GetDisplayName();
        string GetId();
        UserState GetState();
    }

    // The platform's users: the primary user, signing in, and the input device bound to the user.
    public interface IUserManager
    {
        IUser GetPrimaryUser();
        bool TrySilentUserLogin();
        void RequestUserLogin();
        InputDevice GetCurrentDevice();
        bool IsBoundDeviceRequired();
        DetermineCurrentDeviceResult DetermineCurrentDevice();
        void CheckIfUserActuallyChanged();
        void ForceSignOutUser();
    }
}
