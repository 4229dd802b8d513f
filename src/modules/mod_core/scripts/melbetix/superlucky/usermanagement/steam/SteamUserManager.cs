/*
 * Wraps one SteamUser as the fixed primary user. Silent login succeeds exactly when SteamManager
 * is initialized, while explicit login, user-change checks and sign-out do nothing. The device
 * queries report no bound device and success.
 */
using InControl;
using Melbetix.SuperLucky.Global;
using Steamworks;

namespace Melbetix.SuperLucky.UserManagement.Steam
{
	public class SteamUserManager : IUserManager
	{
		/// <summary>
		/// The same instance is returned for the life of the manager; its answers follow Steam's
		/// state rather than being stored here.
		/// </summary>
		private readonly SteamUser _primaryUser = new SteamUser();

		public SteamUserManager()
		{
		}

		public InputDevice GetCurrentDevice()
		{
			return null;
		}

		public bool IsBoundDeviceRequired()
		{
			return false;
		}

		public DetermineCurrentDeviceResult DetermineCurrentDevice()
		{
			return DetermineCurrentDeviceResult.Succeeded;
		}

		public IUser GetPrimaryUser()
		{
			return _primaryUser;
		}

		public bool TrySilentUserLogin()
		{
			if(SteamManager.Initialized) {
				return true;
			}
			return false;
		}

		public void RequestUserLogin() {
		}

		public void CheckIfUserActuallyChanged() {}
		public void ForceSignOutUser() {}
	}
}
