/*
 * Carries the user whose primary-user state changed, sent as an application event.
 */
namespace Melbetix.SuperLucky.UserManagement {
    public class PrimaryUserStateChangedEvent {
        public PrimaryUserStateChangedEvent(IUser user) { User = user; }
        public IUser User { get; private set; }
    }
}
