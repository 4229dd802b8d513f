/*
 * Wraps a RecordStatManager with the stats of one level. The constructor registers coin and point
 * totals in the manager's RunStats store. It registers completion, unlock and play-count stats in
 * its DiskStats store, and keeps LevelPermanentStats for per-item collection flags and DiskStats
 * for ad hoc keys. Flags are stored as numbers and read back as true whenever their integer value
 * is nonzero.
 */
using Melbetix.SuperLucky.Storage;

namespace Melbetix.SuperLucky.Records
{
    public class SuperLuckyLevelStats
    {
        public SuperLuckyLevelStats(RecordStatManager statManager)
        {
            // Same key names as the profile totals, but registered in RunStats rather than
            // DiskStats.
            TotalCoins = statManager.SetupStat("TotalCoins", statManager.RunStats);
            TotalPoints = statManager.SetupStat("TotalPoints", statManager.RunStats);

            LevelCompletion = statManager.SetupStat("LevelCompletion", statManager.DiskStats);
            LevelUnlocked = statManager.SetupStat("LevelUnlocked", statManager.DiskStats);
            TimesPlayed = statManager.SetupStat("TimesPlayed", statManager.DiskStats);

            _levelStorage = statManager.LevelPermanentStats;
            _permanentStorage = statManager.DiskStats;
        }

        public RecordStatManager.Stat TotalCoins { get; private set; }
        public RecordStatManager.Stat TotalPoints { get; private set; }

        public RecordStatManager.Stat LevelCompletion { get; private set; }
        public RecordStatManager.Stat LevelUnlocked { get; private set; }
        public RecordStatManager.Stat TimesPlayed { get; private set; }

        public void SetPermanentStat(string key, float value)
        {
            _permanentStorage.SetStat(key, value);
        }

        public float GetPermanentStat(string key)
        {
            return _permanentStorage.GetStat(key);
        }

        public int GetPermanentIntStat(string key)
        {
            return _permanentStorage.GetIntStat(key);
        }

        public bool WasLevelComplete()
        {
            // Any nonzero integer counts as complete, so 1 and 3 both return true and only 0
            // returns false.
            return (LevelCompletion.GetIntValue() != 0);
        }

        public bool IsLevelUnlocked()
        {
            return (LevelUnlocked.GetIntValue() != 0);
        }
        
        public bool HasCollectedItem(string id)
        {
            return (_levelStorage.GetIntStat(id) != 0);
        }
        
        public void CollectItem(string id)
        {
            // Marks the item with 1.0f under its id, which HasCollectedItem then reads as nonzero.
            _levelStorage.SetStat(id, 1.0f);
        }
        
        private RecordStatManager.StatStorage _levelStorage;
        private RecordStatManager.StatStorage _permanentStorage;
    }
}
