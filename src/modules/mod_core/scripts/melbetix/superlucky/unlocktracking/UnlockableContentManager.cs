/*
 * Decides whether a level or other content may be entered by checking, in turn, chapter progress
 * from the profile stats, DLC entitlement and a global blackboard secret, and returns the first
 * reason that blocks it as an UnlockResult. Level names map to chapter indexes through a fixed
 * switch, and a level's DLC requirement comes from the world map manager's cached metadata. It
 * also keeps the set of element ids whose unlock the player has already seen, which is saved and
 * loaded through SerializeToObjectTable. _myRecord is null until SetRecordElement is called, and
 * AddElementSeenUnlock marks that record dirty whenever it adds a new id. The store-page helpers
 * check their input and forward to the DLC manager.
 */
using System.Collections.Generic;
using Melbetix.SuperLucky.DownloadableContent;
using Melbetix.SuperLucky.Player;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;

namespace Melbetix.SuperLucky.UnlockTracking
{
    public class UnlockableContentManager : ISerializeToObjectTable
    {
        /// <summary>
        /// Only the DLC lock result carries this term as its ReasonTerm.
        /// </summary>
        private const string DlcUnavailableViewStoreTerm = "DLC_Unavailable_Dialog";
        //Singleton stuff
        private static UnlockableContentManager _instance;
        /// <summary>
        /// Record that gets marked dirty when the seen set changes; null until SetRecordElement
        /// runs.
        /// </summary>
        private RecordElement _myRecord = null;

        // save only
        private HashSet<string> _unlockSeenEntries = new HashSet<string>();

        private UnlockableContentManager()
        {
        }

        public static UnlockableContentManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UnlockableContentManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// One method serves both save and load. The count goes through the stream first, then one
        /// string per entry, so reading must consume exactly the count that was written.
        /// </summary>
        public void SerializeToObjectTable(Melbetix.SuperLucky.Records.ObjectTable.AccessStream stream)
        {
            int unlockSeenEntriesSize = _unlockSeenEntries.Count;

            // When writing, this stores the current count; when reading, it overwrites the local
            // with the stored count that drives the loop below.
            stream.Serialize(ref unlockSeenEntriesSize);

            if(stream.IsWriting)
            {
                foreach (string entry in _unlockSeenEntries)
                {
                    string tempString = entry;
                    stream.Serialize(ref tempString);
                }
            }
            else
            {
                // Clearing first makes the loaded entries replace the in-memory set rather than
                // merge into it.
                ClearSaveState();

                for(int i = 0; i < unlockSeenEntriesSize; ++i)
                {
                    string tempString = null;
                    stream.Serialize(ref tempString);
                    _unlockSeenEntries.Add(tempString);
                }
            }
        }

        /// <summary>
        /// Returns None when no IWorldMapManager is registered or there is no cached metadata for
        /// the id, so unknown content counts as free.
        /// </summary>
        public DownloadableContentStateManager.DlcPackageId GetRequiredDlcForContent(string id) {
            LevelMeta metaData = null;
            IWorldMapManager wm = TypeRegistry.Resolve<IWorldMapManager>();
            if (wm == null) {
                return DownloadableContentStateManager.DlcPackageId.None;
            }
            metaData = wm.GetCachedMetaData(id);
            if (metaData != null) {
                return metaData.DlcRequirement;
            }
            return DownloadableContentStateManager.DlcPackageId.None;
        }

        /// <summary>
        /// Indexes 0 to 3 map to the four chapter flags, and a stat value of 0 means locked. Any
        /// other index, including the -1 used for levels that are not hubs, counts as unlocked, as
        /// does a missing record manager.
        /// </summary>
        public bool IsChapterLocked(int index) {
            var profileStats = SuperLuckyRecordManager.Instance;
            if (profileStats == null) {
                return false;
            }

            switch (index)
            {
                case 0:
                    return profileStats.ProfileStats.SkyWorldUnlocked.GetIntValue() == 0;
                case 1:
                    return profileStats.ProfileStats.VeggieVillageUnlocked.GetIntValue() == 0;
                case 2:
                    return profileStats.ProfileStats.HolidayCanyonUnlocked.GetIntValue() == 0;
                case 3:
                    return profileStats.ProfileStats.MostlyGhostlyUnlocked.GetIntValue() == 0;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Example: "Chapter02_Hub_VeggieVillage" gives index 1, which is then checked against
        /// VeggieVillageUnlocked. Any other name keeps -1, so only its DLC requirement can lock it.
        /// </summary>
        public UnlockResult GetUnlockStatus(string levelName) {
            var requiredChapterIndex = -1;
            switch(levelName) {
                case "Chapter01_Hub_Skyworld":
                    requiredChapterIndex = 0;
                    break;
                case "Chapter02_Hub_VeggieVillage":
                    requiredChapterIndex = 1;
                    break;
                case "Chapter03_Hub_HolidayCanyon":
                    requiredChapterIndex = 2;
                    break;
                case "Chapter04_Hub_MostlyGhostly":
                    requiredChapterIndex = 3;
                    break;
            }

            var requiredDlcPackage = GetRequiredDlcForContent(levelName);

            return GetUnlockStatus(requiredChapterIndex, requiredDlcPackage);
        }

        /// <summary>
        /// The order of checks sets which reason is reported. A level that is both chapter-locked
        /// and DLC-locked returns GameProgressRequired, and only the DLC result carries a reason
        /// term.
        /// </summary>
        public UnlockResult GetUnlockStatus(int indexChapterRequired, DownloadableContentStateManager.DlcPackageId packageRequired, string secretRequired = null)
        {
            if (IsChapterLocked(indexChapterRequired))
            {
                return new UnlockResult(UnlockResultType.GameProgressRequired);
            }
            else if (IsDlcLocked(packageRequired))
            {
                return new UnlockResult(UnlockResultType.DlcNotAvailable, DlcUnavailableViewStoreTerm);
            }
            else if(IsSecretLocked(secretRequired))
            {
                return new UnlockResult(UnlockResultType.SecretRequired);
            }

            return new UnlockResult(UnlockResultType.Unlocked);
        }

        private bool IsSecretLocked(string secretRequired)
        {
            // A null or empty secret means no secret is required; otherwise the content stays
            // locked until that blackboard bool is true.
            return !string.IsNullOrEmpty(secretRequired) && !SuperLuckyRecordManager.Instance.GlobalBlackboard.IsBoolTrue(secretRequired);
        }

        public struct UnlockResult
        {
            public UnlockResultType Result;
            public string ReasonTerm;

            public UnlockResult(UnlockResultType type, string term = null)
            {
                Result = type;
                ReasonTerm = term;
            }
        }

        public enum UnlockResultType {
            Unlocked,
            GameProgressRequired,
            DlcNotAvailable,
            SecretRequired,
        }

        public void SetRecordElement(RecordElement unlockManagerRecord, bool markDirty)
        {
            _myRecord = unlockManagerRecord;
            // Passing true flags the record so the current set gets saved even though nothing has
            // been added yet.
            if(markDirty)
            {
                _myRecord.MarkDirty();
            }
        }

        public void ClearSaveState()
        {
            _unlockSeenEntries.Clear();
        }

        public void AddElementSeenUnlock(string elementId)
        {
            // Only a new id marks the record dirty, so adding the same id again triggers no save.
            if(!_unlockSeenEntries.Contains(elementId))
            {
                _unlockSeenEntries.Add(elementId);
                _myRecord.MarkDirty();
            }
        }

        public bool HasElementSeenUnlock(string elementId)
        {
            return _unlockSeenEntries.Contains(elementId);
        }

        /// <summary>
        /// True only for content that requires a DLC the user owns. Content with no DLC requirement
        /// returns false even though it is playable.
        /// </summary>
        public bool HasUnlockedContentFor(string levelName) {
            var requiredDlc = GetRequiredDlcForContent(levelName);
            return requiredDlc != DownloadableContentStateManager.DlcPackageId.None && !IsDlcLocked(requiredDlc);
        }

        public bool IsDlcLocked(DownloadableContentStateManager.DlcPackageId package)
        {
            // Content that needs no package is never DLC-locked.
            if (package == DownloadableContentStateManager.DlcPackageId.None) {
                return false;
            }

            // If the DLC manager is missing, any content that requires a package is treated as
            // locked.
            return DownloadableContentStateManager.Instance == null || !DownloadableContentStateManager.Instance.IsUserEntitledToDlc(package);
        }

        /// <summary>
        /// Logs an error and returns without opening the store when the level needs no package or
        /// the DLC manager is missing.
        /// </summary>
        public void ShowStorePageToUnlock(string levelName) {
            var packageId = GetRequiredDlcForContent(levelName);
            if (packageId == DownloadableContentStateManager.DlcPackageId.None) {
                DebugMelbetix.LogError("Attempted to show DLC store page for " + levelName + " but required package is set to None.  Ignoring attempt");
                return;
            }

            var dlcManager = DownloadableContentStateManager.Instance;
            if (dlcManager == null) {
                DebugMelbetix.LogError("Attempted to show DLC store page for " + levelName + " but DownloadableContentStateManager is null");
                return;
            }

            dlcManager.ShowDlcInStore(packageId);
        }

        /// <summary>
        /// Does the same for a costume, using the costume's own DLC requirement; a null costume is
        /// logged and ignored.
        /// </summary>
        public void ShowStorePageToUnlock(PlayerCostume costume) {
            if (costume == null || costume.DlcUnlockedRequirement == DownloadableContentStateManager.DlcPackageId.None) {
                DebugMelbetix.LogError("Unable to resolve costume or invalid DLC requirement, returning");
                return;
            }

            var dlcManager = DownloadableContentStateManager.Instance;
            if (dlcManager == null) {
                DebugMelbetix.LogError("Attempted to show DLC store page for " + costume.DlcUnlockedRequirement + " but DownloadableContentStateManager is null");
                return;
            }

            dlcManager.ShowDlcInStore(costume.DlcUnlockedRequirement);
        }
    }
}
