/*
 * A fixed user that holds the name, id and state it was constructed with; only the state can
 * change later, through SetState.
 */
namespace Melbetix.SuperLucky.UserManagement.Placeholder {
    public class PlaceholderUser : IUser {
        private string _name;
        private string _id;
        private UserState _state;

        public PlaceholderUser(string name, string id, UserState state) {
            _name = name;
            _id = id;
            _state = state;
        }

        public string GetDisplayName() => _name;

        public string GetId() => _id;

        public void SetState(UserState state) => _state = state;
        
        public UserState GetState() => _state;
    }
}
