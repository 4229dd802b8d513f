/*
 * Registers profile-wide stats in the manager's DiskStats store, including a string stat for the
 * last visited hub, and sets the sky world flag to 1 on every construction. It also tracks coins
 * for analytics. PreviousTotalCoins snapshots TotalCoins at construction, and PurchaseCompleted
 * lowers the snapshot by spent coins. RewardGlobalCoinStat posts any positive gap between total
 * and snapshot as one coin pickup event, then raises the snapshot to match.
 */
using Melbetix.SuperLucky.StatTracking;
using Melbetix.Unity.Config;

namespace Melbetix.SuperLucky.Records
{
	public class SuperLuckyProfileStats
	{
		public SuperLuckyProfileStats(RecordStatManager statManager)
		{
			TotalCoins = statManager.SetupStat("TotalCoins", statManager.DiskStats);
			PendingCoins = statManager.SetupStat ("PendingCoins", statManager.DiskStats);
			TotalPoints = statManager.SetupStat("TotalPoints", statManager.DiskStats);
			TotalLives = statManager.SetupStat("TotalLives", statManager.DiskStats);
			TimesPlayed = statManager.SetupStat("TimesPlayed", statManager.DiskStats);
            DistanceBurrowed = statManager.SetupStat("DistanceBurrowed", statManager.DiskStats);
            TotalLevelsCompleted = statManager.SetupStat("TotalLevelsCompleted", statManager.DiskStats);
            TotalShamrocksCollected = statManager.SetupStat("TotalShamrocksCollected", statManager.DiskStats);
            TotalBuzzkillOnBuzzkillKills = statManager.SetupStat("TotalBuzzkillOnBuzzkillKills", statManager.DiskStats);

			// WORLD UNLOCKS
			SkyWorldUnlocked = statManager.SetupStat("SkyWorldUnlocked", statManager.DiskStats);
			// Written on each construction, so this world reads as unlocked whatever the store
			// held before.
			SkyWorldUnlocked.SetValue(1f);
			VeggieVillageUnlocked = statManager.SetupStat("VeggieVillageUnlocked", statManager.DiskStats);
			HolidayCanyonUnlocked = statManager.SetupStat("HolidayCanyonUnlocked", statManager.DiskStats);
			MostlyGhostlyUnlocked = statManager.SetupStat("MostlyGhostlyUnlocked", statManager.DiskStats);
			LastVisitedHub = statManager.SetupStringStat("LastVisitedHub", statManager.DiskStats);
			LifetimeCoins = statManager.SetupStat ("LifetimeCoins", statManager.DiskStats);
			
			// KEEP TRACK OF COINS TO BE SENT VIA ANALYTICS
			PreviousTotalCoins = TotalCoins.GetIntValue();
		}
		
		public RecordStatManager.Stat TotalCoins { get; private set; }
		public RecordStatManager.Stat PendingCoins { get; private set; }
		public RecordStatManager.Stat TotalPoints { get; private set; }
		public RecordStatManager.Stat TotalLives { get; private set; }
		public RecordStatManager.Stat TimesPlayed { get; private set; }
        public RecordStatManager.Stat DistanceBurrowed { get; private set; }  
	    
	    // WORLD UNLOCKS
		public RecordStatManager.Stat SkyWorldUnlocked { get; private set; }
		public RecordStatManager.Stat VeggieVillageUnlocked { get; private set; }
		public RecordStatManager.Stat HolidayCanyonUnlocked { get; private set; }
		public RecordStatManager.Stat MostlyGhostlyUnlocked { get; private set; }
	    
	    public RecordStatManager.Stat TotalLevelsCompleted { get; private set; }
	    public RecordStatManager.Stat TotalShamrocksCollected { get; private set; }
		
		public RecordStatManager.StringStat LastVisitedHub {get; private set;}
		public RecordStatManager.Stat LifetimeCoins { get; private set; }
		public RecordStatManager.Stat TotalBuzzkillOnBuzzkillKills { get; private set; }
		
		// ANALYTICS
		public int PreviousTotalCoins { get; private set; }
		
		public void PurchaseCompleted(int amount)
		{
			// If TotalCoins dropped by the spent amount, lowering the snapshot by the same amount
			// keeps the unreported gain intact. For example, snapshot 100 and total 130, then
			// spending 20, gives total 110 and snapshot 80, and the gap is still 30.
			PreviousTotalCoins -= amount;
		}
		
		public void RewardGlobalCoinStat()
		{
			int statChange = TotalCoins.GetIntValue() - PreviousTotalCoins;
			
			// A zero or negative change posts nothing and leaves the snapshot unchanged.
			if (statChange <= 0)
				return;
			
			var statTracker = TypeRegistry.Resolve<IStatTracker>();
			// With no tracker registered, the snapshot is not advanced, so the gain is still
			// reported on a later call.
			if (statTracker == null)
				return;
			
			var statEvent = new CollectiblePickedUpStatEvent(CollectiblePickedUpStatEvent.CollectibleType.Coin, "Global", "Global", statChange);
			
			// The snapshot is advanced before posting, so the same gain is not counted again on
			// the next call.
			PreviousTotalCoins += statChange;
			statTracker.ForcePostStatEvent(statEvent, string.Empty);
		}
	}
}
