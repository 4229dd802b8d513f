namespace Melbetix.Unity.Config
{
    // The platform's achievements, by string id; progress is a percentage.
    public interface IAchievementHandler
    {
        /// <summary>
        /// Takes the id as a string, as made by AchievementTable.AchievementIdToString.
        /// </summary>
        void UnlockAchievement(string achievementId);
        void UpdateAchievementProgress(string achievementId, int progress);
    }
}
