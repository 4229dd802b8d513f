using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.StatTracking;
using Melbetix.Unity.Config;

namespace Melbetix.SuperLucky.Gameplay.Trinkets
{
    // Rewards for trinkets: the lucky letters (L, U, C, K, Y) by index, the stat event of a collected reward, and
    // pending coins (brought back from a level) granted to the profile.
    public static class TrinketRewardManager
    {
        private const string TokenLetters = "lucky";

        public static string GetTokenLetter(int index)
        {
            return TokenLetters[index].ToString();
        }

        // Posts the reward's stat event; false when there is nothing to post.
        public static bool NotifyTrinketCollected(TrinketRewardData data, string itemId)
        {
            IStatTracker tracker = TypeRegistry.Resolve<IStatTracker>();
            if (data == null || data.StatEventOnCollect == null || tracker == null)
            {
                return false;
            }
            tracker.ForcePostStatEvent(data.StatEventOnCollect.GetCopyOfStatEvent(), itemId);
            return true;
        }

        public static void CollectPendingCoins(int coins, bool addToLifetime)
        {
            SuperLuckyProfileStats stats = SuperLuckyRecordManager.Instance.ProfileStats;
            stats.TotalCoins.Increment(coins);
            if (addToLifetime)
            {
                stats.LifetimeCoins.Increment(coins);
            }
        }
    }
}
