using UnityEngine;

namespace Melbetix.SuperLucky.Achievements
{
    // The game's achievements and how their ids and progress are given to the platform.
    public static class AchievementTable
    {
        public enum Achievements
        {
            UNKNOWN = 0,
            ACH_PROLOGUE = 1,
            ACH_CLOVERS_SKYWORLD = 2,
            ACH_CLOVERS_VEGGIE = 3,
            ACH_CLOVERS_HOLIDAY = 4,
            ACH_CLOVERS_SPOOKY = 5,
            ACH_CLOVERS_DLC1 = 6,
            ACH_PRICERIGHT = 7
        }

        public static string AchievementIdToString(Achievements achievement)
        {
            return ((int)achievement).ToString();
        }

        public static int ProgressFromRatio(int count, int total)
        {
            return total <= 0 ? 0 : Mathf.Clamp(Mathf.RoundToInt(100f * count / total), 0, 100);
        }
    }

    // Named achievement ids used where no table entry is meant.
    public static class AchievementId
    {
        public const AchievementTable.Achievements None = AchievementTable.Achievements.UNKNOWN;
    }

    // Achievements unlocked by name for a part of the player's career.
    public enum Career
    {
        Foxhole
    }
}
