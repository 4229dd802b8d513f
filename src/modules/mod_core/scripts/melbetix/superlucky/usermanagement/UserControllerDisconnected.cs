/*
 * Holds no data, so receivers can act only on its type.
 */
using InControl;
using Melbetix.SuperLucky.Global;

namespace Melbetix.SuperLucky.UserManagement {
    public class UserControllerDisconnected {
        public UserControllerDisconnected() {
        }
    }
}
