/*
 * Keeps the owned and active state of every player costume, loaded from the resource folder on
 * first access to the lazily created singleton. Costumes are split into a head slot and a body
 * slot (anything that is not a head), and activation keeps one active costume per slot. Changes to
 * ownership or activation mark the record element given through SetRecordElement as dirty and
 * schedule a disk save, so that element must be set first. SerializeToObjectTable writes the
 * status map by costume name and rebuilds it on load, filling in defaults for costumes the save
 * does not mention.
 */
using System;
using System.Collections.Generic;
using Melbetix.Unity.Debug;
using Melbetix.SuperLucky.Records;
using static Melbetix.SuperLucky.Records.ObjectTable;
using Melbetix.Unity.Config;
using Melbetix.SuperLucky.Achievements;
using System.Linq;

namespace Melbetix.SuperLucky.Player
{
    public class PlayerCostumeManager : ISerializeToObjectTable
    {
        public delegate void OnActiveCostumeChangedDelegate(PlayerCostume newCostume);
        /// <summary>
        /// Static, so subscribers stay attached across ClearSaveState; raised by TryActivateCostume
        /// after the new costume is marked active.
        /// </summary>
        public static OnActiveCostumeChangedDelegate OnActiveCostumeChanged;

        public delegate void OnCostumeReactionCompleteDelegate();
        public static OnCostumeReactionCompleteDelegate OnCostumeReactionComplete;

        public delegate void OnCostumeEquipCompleteDelegate();
        public static OnCostumeEquipCompleteDelegate OnCostumeEquipComplete;

        /// <summary>
        /// Value type, so every change is made on a copy and written back into the map.
        /// </summary>
        private struct CostumeStatus
        {
            public bool Owned;
            public bool Active;
        }

        private static PlayerCostumeManager _instance;
        public static PlayerCostumeManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PlayerCostumeManager();
                    // Initialize runs once here, before the first caller sees the instance.
                    _instance.Initialize();
                }

                return _instance;
            }
        }
        public List<PlayerCostume> DefaultCostumes = new List<PlayerCostume>();

        /// <summary>
        /// Keyed by asset name; serialization stores names and maps them back through this table on
        /// load.
        /// </summary>
        private Dictionary<string, PlayerCostume> _costumeLookupTable = new Dictionary<string, PlayerCostume>();
        
        private Dictionary<PlayerCostume, CostumeStatus> _costumeStatusMap = new Dictionary<PlayerCostume, CostumeStatus>();

        public PlayerCostume ActiveCostumeHead { get { return GetActiveCostume<PlayerCostumeHead>(); } }
        public PlayerCostume[] AvailableHeadCostumes
        {
            get
            {
                return _costumeStatusMap.Keys.Where(x => x is PlayerCostumeHead).ToArray();
            }
        }

        public PlayerCostume ActiveCostumeBody { get { return GetActiveCostume<PlayerCostumeBody>(); } }
        public PlayerCostume[] AvailableBodyCostumes
        {
            get
            {
                return _costumeStatusMap.Keys.Where(x => x is PlayerCostumeBody).ToArray();
            }
        }

        private Records.RecordElement _myRecord;

        private PlayerCostume GetActiveCostume<T>() where T : PlayerCostume
        {
            PlayerCostume activeCostume = null;
            try
            {
                // Single throws when the slot has no active costume or more than one, so the
                // exception is logged and null is returned instead.
                activeCostume = _costumeStatusMap.Where(kvp => kvp.Key is T ).Where(kvp => kvp.Value.Active).Single().Key;
            }
            catch(Exception ex)
            {
                DebugMelbetix.LogException(ex);
            }

            return activeCostume;
        }

        private void Initialize()
        {
            DefaultCostumes.Clear();

            // Only the first costume with a given name is registered; later duplicates are logged
            // and left out of both tables.
            var costumes = UnityEngine.Resources.LoadAll<PlayerCostume>("ScriptableObjectInstances/PlayerCostumes");
            foreach (var costume in costumes)
            {
                if (_costumeLookupTable.ContainsKey(costume.name))
                {
                    DebugMelbetix.LogError("Costumes must have unique names, conflict detected for: " + costume.name);
                    continue;
                }

                _costumeLookupTable[costume.name] = costume;
                if (costume.OwnedByDefault)
                {
                    DefaultCostumes.Add(costume);
                }

                // A costume owned by default also starts active, so a fresh player wears the
                // defaults.
                CostumeStatus status = new CostumeStatus
                {
                    Owned = costume.OwnedByDefault,
                    Active = costume.OwnedByDefault,
                };
                _costumeStatusMap[costume] = status;
            }
        }

        public void GrantOwnershipForCostume(PlayerCostume costume)
        {
            CostumeStatus status;
            // A costume missing from the map yields a default status with Owned false, so it is
            // added as owned but not active.
            _costumeStatusMap.TryGetValue(costume, out status);

            if (status.Owned)
            {
                return;
            }

            status.Owned = true;
            _costumeStatusMap[costume] = status;

            _myRecord.MarkDirty();
            SuperLuckyRecordManager.Instance.DoDelayedDiskOnlySave();
        }

        public bool DoesPlayerOwnCostume(PlayerCostume costume)
        {
            if (_costumeStatusMap.ContainsKey(costume))
            {
                return _costumeStatusMap[costume].Owned;
            }
            return false;
        }

        public bool IsCostumeActive(PlayerCostume costume)
        {
            if (_costumeStatusMap.ContainsKey(costume))
            {
                return _costumeStatusMap[costume].Active;
            }
            return false;
        }

        public bool TryActivateCostume(PlayerCostume costume)
        {
            // The costume must be in the map; the indexer throws for an unknown costume.
            var costumeStatus = _costumeStatusMap[costume];
            if (!costumeStatus.Owned)
            {
                return false;
            }

            // Any non-head costume is treated as the body slot here.
            var previouslyActive = (costume is PlayerCostumeHead) ? ActiveCostumeHead : ActiveCostumeBody;
            if (previouslyActive != null)
            {
                // Clearing the previous costume first leaves one active costume in the slot; when
                // the costume was already active it is cleared and then set again on the same
                // entry.
                var previouslyActiveStatus = _costumeStatusMap[previouslyActive];
                previouslyActiveStatus.Active = false;

                _costumeStatusMap[previouslyActive] = previouslyActiveStatus;
            }

            costumeStatus.Active = true;
            _costumeStatusMap[costume] = costumeStatus;

            if (OnActiveCostumeChanged != null)
            {
                OnActiveCostumeChanged(costume);
            }

            _myRecord.MarkDirty();
            SuperLuckyRecordManager.Instance.DoDelayedDiskOnlySave();
            return true;
        }

        public void NotifyCostumeReactionComplete()
        {
            if (OnCostumeReactionComplete != null)
            {
                OnCostumeReactionComplete();
            }
        }

        public void NotifyCostumeEquipComplete()
        {
            if (OnCostumeEquipComplete != null)
            {
                OnCostumeEquipComplete();
            }
        }

        public void SerializeToObjectTable(AccessStream stream)
        {
            // With this config flag set nothing is read or written, not even the count, and the
            // in-memory state is left as it is.
            if (ConfigUtility.IsBoolSet("disableCostumePersistence"))
            {
                return;
            }
            // The count comes first so the reader knows how many name, owned and active triples
            // follow.
            var size = _costumeStatusMap.Count;
            stream.Serialize(ref size);

            if (stream.IsWriting)
            {
                foreach (var kvp in _costumeStatusMap)
                {
                    var name = kvp.Key.name;
                    var owned = kvp.Value.Owned;
                    var active = kvp.Value.Active;

                    stream.Serialize(ref name);
                    stream.Serialize(ref owned);
                    stream.Serialize(ref active);
                }

            }
            else
            {
                // Loading replaces the map entirely; entries whose names are no longer known are
                // dropped and logged rather than failing the load.
                _costumeStatusMap.Clear();
                for (int i = 0; i < size; ++i)
                {
                    var name = string.Empty;
                    var owned = false;
                    var active = false;

                    stream.Serialize(ref name);
                    stream.Serialize(ref owned);
                    stream.Serialize(ref active);

                    PlayerCostume costume = null;
                    if (!_costumeLookupTable.TryGetValue(name, out costume))
                    {
                        DebugMelbetix.LogErrorFormat("Found save data for costume {0} but this costume is not known, skipping.", name);
                        continue;
                    }

                    var status = new CostumeStatus
                    {
                        Owned = owned,
                        Active = active,
                    };
                    _costumeStatusMap[costume] = status;
                }

                // Costumes added since the save was made get their default ownership. One is made
                // active only if no costume in its slot is active yet, counting defaults added
                // earlier in this loop. For example, with a saved active head, a new default head
                // becomes owned but stays inactive.
                foreach (var costume in _costumeLookupTable.Values)
                {
                    if (!_costumeStatusMap.ContainsKey(costume))
                    {
                        var isHead = costume is PlayerCostumeHead;
                        _costumeStatusMap[costume] = new CostumeStatus
                        {
                            Owned = costume.OwnedByDefault,
                            Active = costume.OwnedByDefault && !_costumeStatusMap.Any(kvp => kvp.Value.Active && (kvp.Key is PlayerCostumeHead) == isHead),
                        };
                    }
                }
            }
        }

        public void SetRecordElement(Records.RecordElement costumeManagerRecord)
        {
            // Must be called before any ownership or activation change, which marks this element
            // dirty.
            _myRecord = costumeManagerRecord;
        }

        public void ClearSaveState()
        {
            // Both tables are emptied so Initialize can rebuild them from the resources without
            // hitting its duplicate-name check.
            _costumeLookupTable.Clear();
            _costumeStatusMap.Clear();

            Initialize();
        }

        /// <summary>
        /// Returns true only if every non-null costume in the array is owned; null entries are
        /// skipped and still count as progress.
        /// </summary>
        public bool CheckMainCostumeStatus(PlayerCostume[] costumesToCheck)
        {
            int progressAmount = costumesToCheck.Length;

            bool allObtained = true;            
            for (int i = 0; i < costumesToCheck.Length; ++i)
            {
                var costume = costumesToCheck[i];
                if (costume != null)
                {
                    CostumeStatus status;
                    _costumeStatusMap.TryGetValue(costume, out status);

                    if (!status.Owned)
                    {
                        allObtained = false;
                        // Progress starts at the array length and drops by one per unowned
                        // costume: 5 costumes with 2 unowned gives 3.
                        progressAmount--;
                    }
                }
            }

            //! report to achievements
            if (!allObtained)
            {
                // Progress is reported only while some costume is still missing, and only if a
                // handler is registered.
                var reporter = TypeRegistry.Resolve<IAchievementHandler>();
                if (reporter != null)
                {
                    // The ratio is progressAmount over 8, independent of the array length.
                    var progressPercent = AchievementTable.ProgressFromRatio(progressAmount, 8);
                    reporter.UpdateAchievementProgress(AchievementTable.AchievementIdToString(AchievementTable.Achievements.ACH_PRICERIGHT), progressPercent);
                }
            }

            return allObtained;
        }
    }
}
