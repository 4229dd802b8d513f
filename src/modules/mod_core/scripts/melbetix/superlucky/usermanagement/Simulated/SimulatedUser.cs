/*
 * A user whose login state is driven by SimulatedRequests. While logged in, it keeps one pending
 * request that offers LoggedOut; while logged out, the request offers LoggedIn; and the None state
 * cancels the request. Answering the request calls SetState, which creates the next opposite
 * request and tells the owning manager, so the user can be toggled back and forth as many times as
 * needed. The constructor sets up the first request but does not notify the manager.
 */
using static Melbetix.SuperLucky.Global.SimulatedRequests;
using Melbetix.SuperLucky.Global;

namespace Melbetix.SuperLucky.UserManagement.Simulated {
    public class SimulatedUser : IUser {
        private string _name;
        private string _id;
        private UserState _state;
        /// <summary>
        /// At most one pending request exists at a time; it is cancelled before a new one replaces
        /// it.
        /// </summary>
        private PendingRequest _activeRequest;
        private SimulatedUserManager _manager;

        public SimulatedUser(SimulatedUserManager manager, string name, string id, UserState state) {
            _manager = manager;
            _name = name;
            _id = id;
            _state = state;
            
            if (_state == UserState.LoggedIn) {
                CreateLogoutRequest();
            } else {
                CreateLoginRequest();
            }
        }

        public string GetDisplayName() => _name;

        public string GetId() => _id;
        public void CancelRequest() {
            if (_activeRequest != null) {
                _activeRequest.Cancel();
                _activeRequest = null;
            }
        }
        public UserState GetState() => _state;
        public void SetState(UserState state) {
            // Setting the same state again does nothing, so it creates no extra request and sends
            // no notification.
            if (_state != state) {
                _state = state;
                if (_state == UserState.LoggedIn) {
                    CreateLogoutRequest();
                } else if (_state == UserState.LoggedOut) {
                    CreateLoginRequest();
                } else if (_state == UserState.None) {
                    // After None, no request remains, so this user can no longer be toggled
                    // through requests.
                    CancelRequest();
                }
                
                _manager.NotifyUserStateChanged(this);
            }
        }
        private void CreateLogoutRequest() {
            // Cancelling first keeps the user from ever holding two live requests.
            CancelRequest();
            _activeRequest = SimulatedRequests.CreateRequest($"{_name} login state", (UserState state) => SetState(state), new[] {
                UserState.LoggedOut
            });
        }
        private void CreateLoginRequest() {
            CancelRequest();
            _activeRequest = SimulatedRequests.CreateRequest($"{_name} login state", (UserState state) => SetState(state), new[] {
                UserState.LoggedIn
            });
        }
    }

}
