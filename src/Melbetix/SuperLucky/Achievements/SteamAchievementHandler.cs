using Melbetix.Unity.Config;
using Steamworks;

namespace Melbetix.SuperLucky.Achievements
{
    // The platform's achievements on Steam: an unlock sets and stores the achievement; progress is shown out of 100.
    public class SteamAchievementHandler : IAchievementHandler
    {
        public void UnlockAchievement(string achievementId)
        {
            if (SteamManager.Initialized && SteamUserStats.SetAchievement(achievementId))
            {
                SteamUserStats.StoreStats();
            }
        }

        public void UpdateAchievementProgress(string achievementId, int progress)
        {
            if (progress >= 100)
            {
                UnlockAchievement(achievementId);
            }
            else if (SteamManager.Initialized)
            {
                SteamUserStats.IndicateAchievementProgress(achievementId, (uint)progress, 100);
            }
        }
    }
}
