/*
 * Reports the Steam persona name and Steam ID as the user while SteamManager is initialized;
 * otherwise both return "Not logged in" and the state is LoggedOut. Nothing is cached, so each
 * call reads the current Steam state.
 */
using Steamworks;
using System;

namespace Melbetix.SuperLucky.UserManagement.Steam
{
	class SteamUser : IUser
	{
		public SteamUser()
		{
		}

		public String GetDisplayName()
		{
			if ( SteamManager.Initialized )
			{
				return SteamFriends.GetPersonaName();
			}
			return "Not logged in";
		}

		public String GetId()
		{
			if ( SteamManager.Initialized )
			{
				return Steamworks.SteamUser.GetSteamID().ToString();
			}
			return "Not logged in";
		}

		public UserState GetState()
		{
			if(SteamManager.Initialized) {
				return UserState.LoggedIn;
			}
			return UserState.LoggedOut;
		}
	}
}
