using Ionic.Zlib;
using Melbetix.SuperLucky.Debug;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Gameplay.Tracking;
using Melbetix.SuperLucky.Player;
using Melbetix.SuperLucky.QuestSystem;
using Melbetix.SuperLucky.Records.Serialization.Binary;
using Melbetix.SuperLucky.Records.Serialization.Json;
using Melbetix.SuperLucky.Sequences;
using Melbetix.SuperLucky.StatTracking;
using Melbetix.SuperLucky.Storage;
using Melbetix.SuperLucky.UnlockTracking;
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Melbetix.SuperLucky.Gsfu.GsfuDataSerializer;

namespace Melbetix.SuperLucky.Records
{
    public class SuperLuckyRecordManager : MonoBehaviour
    {
        private RecordStatManager _levelStatManager;
        public static SuperLuckyRecordManager Instance { get; private set; }
        public static bool IsLevelLoaded
        {
            get { return Instance != null && Instance.ActiveLevelContainer != null; }
        }
        public static bool IsProfileLoaded
        {
            get { return Instance != null && Instance.ProfileRecordContainer != null; }
        }

        public RecordContainer ActiveLevelContainer { get; private set; }
        public RecordContainer ProfileRecordContainer { get; private set; }

        public SuperLuckyLevelStats LevelStats { get; private set; }
        public SuperLuckyProfileStats ProfileStats { get; private set; }

        public RecordStatManager CurrentLevelStatManager { get { return _levelStatManager; } }
        public RecordStatManager ProfileStatManager { get; private set; }

        public Blackboard GlobalBlackboard { get; private set; }

        public static InitializationState GetState()
        {
            if (Instance == null || Instance._recordManager == null) { return InitializationState.None; }

            return Instance._recordManager.GetState();
        }

        public bool SaveFileJustWiped = false;
        IEnumerator DelayedSaveRoutine(bool diskOnly = false)
        {
            // Give 1 second before you get disk saved
            yield return new WaitForSeconds(1f);

            float endTime = 0f;
            while (CutsceneSequence.HasActiveCutscene || Time.unscaledTime < endTime)
            {
                if (CutsceneSequence.HasActiveCutscene) { endTime = Time.unscaledTime + 1f; }

                yield return null;
            }

            if (diskOnly) {
                SaveDiskOnly();
            }
            else {
                SaveEndOfLevel();
            }
        }

        private void RefreshStats(RecordPermanence permanence)
        {
            if (_levelStatManager != null) { _levelStatManager.Refresh(permanence); }
        }

        private System.Collections.Generic.List<RecordContainer> _activeContainers = new List<RecordContainer>();

        private void AddActiveContainer(RecordContainer container)
        {
            if (container == null || _activeContainers.Contains(container)) { return; }

            _activeContainers.Add(container);
        }

        private void RemoveActiveContainer(RecordContainer container)
        {
            if (container == null) { return; }

            _activeContainers.Remove(container);
        }

        private List<RecordContainer> _tempContainers = new List<RecordContainer>();
        // This is for cinematic mostly, but will be for level status as well.
        public void AddTemporaryActiveContainer(string id)
        {
            RecordContainer container = _recordManager.GetOrCreateRecordContainer(id);
            if (!_tempContainers.Contains(container)) { _tempContainers.Add(container); }

            AddActiveContainer(container);
        }

        private Coroutine _saveRoutine = null;// Keeps the game from saving at the "same time" and thus writing to the file while game objects can be rapidly changing.

        public void DoDelayedSave() {
            if (_saveRoutine != null) { return; }
            _saveRoutine = StartCoroutine(DelayedSaveRoutine());
        }

        public void DoDelayedDiskOnlySave() {
            if (_saveRoutine != null) { return; }
            _saveRoutine = StartCoroutine(DelayedSaveRoutine(true));
        }

        private Dictionary<string, LevelInfo> _levelInfo = new Dictionary<string, LevelInfo>();

        public LevelInfo GetOrCreateLevelInfo(string levelName)
        {
            if (_initialized == false)
            {
                DebugMelbetix.LogError("INITIALIZING RECORD MANAGER MID-LEVEL. Record manager should be initialized on LoginScreen.");
                Initialize();
                Panic();
            }

            LevelInfo info = null;
            _levelInfo.TryGetValue(levelName, out info);
            if (info == null)
            {
                RecordContainer container = _recordManager.GetOrCreateRecordContainer(levelName);
                ElementRegister register = new ElementRegister(this, container.GetOrCreateRecord("LevelInfo"));
                RecordStatManager statManager = new RecordStatManager(register);
                SuperLuckyLevelStats stats = new SuperLuckyLevelStats(statManager);
                info = new LevelInfo(statManager, stats);

                _levelInfo[levelName] = info;
            }

            return info;
        }

        public SuperLuckyLevelStats GetLevelStats(string levelName)
        {
            return GetOrCreateLevelInfo(levelName).LevelStats;
        }

        public void SetActiveLevelContainer(string levelName)
        {
            if (_initialized == false)
            {
                DebugMelbetix.LogError("INITIALIZING RECORD MANAGER MID-LEVEL. Record manager should be initialized on LoginScreen.");
                Initialize();
                Panic();
            }

            RecordContainer newContainer = _recordManager.GetOrCreateRecordContainer(levelName);
            if (newContainer == ActiveLevelContainer) { return; }

            RemoveActiveContainer(ActiveLevelContainer);
            ActiveLevelContainer = _recordManager.GetOrCreateRecordContainer(levelName);
            AddActiveContainer(ActiveLevelContainer);

            LevelInfo info = GetOrCreateLevelInfo(levelName);
            _levelStatManager = info.LevelRecordStatManager;
            _levelStatManager.Refresh(RecordPermanence.Level);
            LevelStats = info.LevelStats;
        }

        private Record GetOrCreateRecord(string recordID)
        {
            if (ActiveLevelContainer == null) { return null; }

            return ActiveLevelContainer.GetOrCreateRecord(recordID);
        }

        private bool CopyMaxPermanence(Record record, RecordElement element, RecordPermanence minPermanence, RecordPermanence maxPermanence)
        {
            if (minPermanence == maxPermanence) { return false; }

            // Copy's data up from the disk or from a level into a permanence with greater longevity. This
            // will stop using the permanence bucket going too high to match the max load record.
            ObjectTable table = record.GetOrCreateBucket(RecordPermanenceHelper.GetBucketID(minPermanence)).GetOrCreateTable(element.ID);
            for (int permanence = ((int)minPermanence) + 1; permanence <= ((int)maxPermanence); permanence++)
            {
                TableBucket bucket = record.GetBucket(RecordPermanenceHelper.GetBucketID((RecordPermanence)permanence));
                if (bucket == null) { continue; }
                ObjectTable sourceTable = bucket.GetExistingTable(element.ID);
                if (sourceTable == null) { continue; }
                table.CopyTable(sourceTable);
                element.SerializeFromTable();
                return true; // Assumes there is never elements that are deeper in this recursion hierarchy. More efficent (thought needs validation)
            }

            return false;
        }

        public class ElementRegister
        {
            private Record _record;
            private SuperLuckyRecordManager _manager;

            public ElementRegister(SuperLuckyRecordManager manager, Record record)
            {
                _manager = manager;
                _record = record;
            }

            public RecordElement RegisterElement(string id, ISerializeToObjectTable serializer, RecordPermanence minPermanence, RecordPermanence maxPermanence)
            {
                return _manager.RegisterRecordElement(_record, id, serializer, minPermanence, maxPermanence);
            }
        }

        private class ElementMeta
        {
            public ElementMeta(RecordPermanence minPermanence, RecordPermanence maxPermanence) { MinPermanence = minPermanence; MaxPermanence = maxPermanence; }

            public RecordPermanence MinPermanence { get; private set; }
            public RecordPermanence MaxPermanence { get; private set; }

            public void Initialize(RecordPermanence minPermanence, RecordPermanence maxPermanence)
            {
                MinPermanence = minPermanence;
                MaxPermanence = maxPermanence;
            }
        }

        public ElementRegister CreateLevelElementRegister(string recordID)
        {
            Record record = GetOrCreateRecord(recordID);

            if (record != null)
            {
                return new ElementRegister(this, record);
            }

            return null;
        }

        private RecordElement RegisterRecordElement(Record record, string id, ISerializeToObjectTable serializer, RecordPermanence minPermanence, RecordPermanence maxPermanence)
        {
            RecordElement element = record.GetElement(id);
            if (element != null)
            {
                ElementMeta meta = element.Meta as ElementMeta;
                if (meta == null) { meta = new ElementMeta(minPermanence, maxPermanence); element.SetMeta(meta); }
                else { meta.Initialize(minPermanence, maxPermanence); }

                element.SetSerializer(serializer);

                // copies max permanence serialized data if it's newer than it is now and good to go now.
                // then if not serialized, serialize the data from the new serializer and copy max permanence to good to go.
                if (CopyMaxPermanence(record, element, minPermanence, maxPermanence) == false && element.IsEmpty == false)
                {
                    element.SerializeFromTable();
                }

               
            }
            else
            {
                element = record.GetOrCreateElement(id, RecordPermanenceHelper.GetBucketID(minPermanence), serializer, new ElementMeta(minPermanence, maxPermanence));
                if (CopyMaxPermanence(record, element, minPermanence, maxPermanence) == false && element.IsEmpty == false)
                {
                   
                    element.SerializeFromTable();
                }
                
            }

            return element;
        }

        public void NotifyStartOfLevel(string levelID)
        {
            // This clears previous level info, so I don't have to Save/Clear and edge cases of leveling when you don't clear data correctly will be handled here.
            ClearLevelPermanence();

            SetActiveLevelContainer(levelID);
        }

        private void ProcessElementState(Record record, RecordElement element, TableBucket fromBucket, TableBucket toBucket, RecordPermanence requiredPermanence, bool requireChange)
        {
            ElementMeta meta = element.Meta as ElementMeta;
            if (meta == null) { return; }

            switch (element.State)
            {
                case RecordElement.ChangeState.None:
                    if (requireChange) { return; }
                    break;
                case RecordElement.ChangeState.NeedsSerialization:

                    bool isValid = element.Serializer != null;
                    if(isValid && element.Serializer is UnityEngine.Object && (element.Serializer as UnityEngine.Object) == null) { isValid = false; }

                    if (isValid) { element.SerializeToTable(); } // Note: Don't provide serializers that do nothing in their own Serialize() methods!
                    else
                    {
                        // Problem. If we didn't find the serializer, it's either not registered or something is WRONG!
                    }
                    break;
                case RecordElement.ChangeState.HasSerialized:
                    break;
            }

            if (meta.MaxPermanence >= requiredPermanence && meta.MinPermanence <= requiredPermanence)
            {
                ObjectTable fromObjectTable = fromBucket.GetExistingTable(element.ID);
                if (fromObjectTable != null)
                {
                    ObjectTable toBucketTable = toBucket.GetOrCreateTable(element.ID);
                    toBucketTable.CopyTable(fromObjectTable);
                }

                element.ClearChangeState();
            }
        }

        public void SaveCheckpoint()
        {
            if (ActiveLevelContainer == null) { SetActiveLevelContainer(SceneUtility.GetSceneName()); }

            // Not sure if foreach iteration is a detail you want to hide or not... or if it matters... or what happens when you modify in foreach loops while enumating containers.
            // Your in charge of performance risks knowing this is client side.
            foreach (RecordContainer container in _activeContainers)
            {
                foreach (KeyValuePair<string, Record> kvp in container.EachRecord)
                {
                    Record record = kvp.Value;
                    if(!record.IsDirty) { continue; }

                    TableBucket fromBucket = record.GetOrCreateBucket(RecordPermanenceHelper.GetBucketID(RecordPermanence.Checkpoint));
                    TableBucket toBucket = record.GetOrCreateBucket(RecordPermanenceHelper.GetBucketID(RecordPermanence.Level));

                    foreach (KeyValuePair<string, RecordElement> kvpElements in kvp.Value.EachElement)
                    {
                        ProcessElementState(kvp.Value, kvpElements.Value, fromBucket, toBucket, RecordPermanence.Level, true);
                    }

                    record.ValidateDirty();
                }
            }

            IStatTracker statTracker = TypeRegistry.Resolve<IStatTracker>();
            statTracker.OnFinishedCheckpoint();
        }

        public void ClearCheckpointPermanence()
        {
            // Not sure if foreach iteration is a detail you want to hide or not... or if it matters... or what happens when you modify in foreach loops while enumating containers.
            // Your in charge of performance risks knowing this is client side.
            foreach (RecordContainer container in _activeContainers)
            {
                foreach (KeyValuePair<string, Record> kvp in container.EachRecord)
                {
                    Record record = kvp.Value;
                    TableBucket bucket = record.GetBucket(RecordPermanenceHelper.GetBucketID(RecordPermanence.Checkpoint));
                    if (bucket != null) { bucket.Clear(); }

                    foreach (KeyValuePair<string, RecordElement> kvpElements in record.EachElement)
                    {
                        RecordElement element = kvpElements.Value;
                        ElementMeta meta = element.Meta as ElementMeta;
                        if (meta == null) { continue; }
                        if ((int)meta.MinPermanence > (int)RecordPermanence.Checkpoint) { continue; }

                        element.ClearChangeState();
                    }

                    record.ValidateDirty();
                }
            }

            RefreshStats(RecordPermanence.Checkpoint);
            IStatTracker statTracker = TypeRegistry.Resolve<IStatTracker>();
            statTracker.OnLifeLost();
        }

        public void ClearLevelPermanence()
        {
            // Not sure if foreach iteration is a detail you want to hide or not... or if it matters... or what happens when you modify in foreach loops while enumating containers.
            // Your in charge of performance risks knowing this is client side.

            foreach (RecordContainer container in _activeContainers)
            {
                foreach (KeyValuePair<string, Record> kvp in container.EachRecord)
                {
                    Record record = kvp.Value;
                    TableBucket bucket = record.GetBucket(RecordPermanenceHelper.GetBucketID(RecordPermanence.Level));
                    if (bucket != null) { bucket.Clear(); }

                    TableBucket checkBucket = record.GetBucket(RecordPermanenceHelper.GetBucketID(RecordPermanence.Checkpoint));
                    if (checkBucket != null) { checkBucket.Clear(); }

                    foreach (KeyValuePair<string, RecordElement> kvpElements in record.EachElement)
                    {
                        RecordElement element = kvpElements.Value;
                        ElementMeta meta = element.Meta as ElementMeta;
                        if (meta == null) { continue; }
                        if ((int)meta.MinPermanence > (int)RecordPermanence.Level) { continue; }

                        element.ClearChangeState();
                    }

                    record.ValidateDirty();
                }
            }

            RefreshStats(RecordPermanence.Level);
            IStatTracker statTracker = TypeRegistry.Resolve<IStatTracker>();
            statTracker.OnAllLivesLost();
        }

        public void SerializeModifiedElements()
        {
            // Not sure if foreach iteration is a detail you want to hide or not... or if it matters... or what happens when you modify in foreach loops while enumating containers.
            // Your in charge of performance risks knowing this is client side.

            foreach (RecordContainer container in _activeContainers)
            {
                foreach (KeyValuePair<string, Record> kvp in container.EachRecord)
                {
                    Record record = kvp.Value;
                    if(!record.IsDirty) { continue; }

                    foreach (KeyValuePair<string, RecordElement> kvpElements in kvp.Value.EachElement)
                    {
                        RecordElement element = kvpElements.Value;

                        switch (element.State)
                        {
                            case RecordElement.ChangeState.NeedsSerialization:
                                element.SerializeToTable();
                                break;
                        }
                    }
                }
            }


        }

        public void UnlockRegion(string regionToUnlock)
        {
            switch (regionToUnlock)
            {
                case "VeggieVillage":
                    ProfileStats.VeggieVillageUnlocked.SetValue(1f);
                    break;
                case "HolidayCanyon":
                    ProfileStats.HolidayCanyonUnlocked.SetValue(1f);
                    break;
                case "MostlyGhostly":
                    ProfileStats.MostlyGhostlyUnlocked.SetValue(1f);
                    break;
                default:
                    return;
            }   
        }

        public void IncrementTimesPlayed(string levelName, bool loadTypeIsStart = false)
        {
            if (string.IsNullOrEmpty(levelName)) { return; }

            // Hmm. This is getting weird here, didn't foresee this being done like this.
            AddTemporaryActiveContainer(levelName); // Need to deactivate on save then!

            LevelInfo info = GetOrCreateLevelInfo(levelName);

            info.LevelStats.TimesPlayed.Increment();

            if (loadTypeIsStart)
            {
                ProfileStats.TimesPlayed.Increment();
            }
        }

        private void ProcessEndOfLevel()
        {
            if (LevelStats.LevelCompletion.GetIntValue() <= 0)
            {
                ProfileStats.TotalLevelsCompleted.Increment();
            }

            LevelStats.LevelCompletion.Increment();
            LevelStats.LevelUnlocked.Increment();

            ProfileStats.PendingCoins.Increment(LevelStats.TotalCoins.GetValue());
            ProfileStats.TotalPoints.Increment(LevelStats.TotalPoints.GetValue());

            IStatTracker statTracker = TypeRegistry.Resolve<IStatTracker>();
            if (statTracker != null) { statTracker.OnFinishedLevel(); }
        }

        private void DeactivateTempContainers()
        {
            for (int i = 0; i < _tempContainers.Count; i++)
            {
                RecordContainer container = _tempContainers[i];
                if(container == ActiveLevelContainer) { continue; }

                RemoveActiveContainer(container);
            }

            _tempContainers.Clear();
        }

        public void SaveDiskOnly()
        {
            if(_saveRoutine != null) { StopCoroutine(_saveRoutine); _saveRoutine = null; }

            // Not sure if foreach iteration is a detail you want to hide or not... or if it matters... or what happens when you modify in foreach loops while enumating containers.
            // Your in charge of performance risks knowing this is client side.

            // Each element needs to serialize it's current data to the object table now.
            // This allows early ejection of the routine as soon as possible. PROFILING due!
            foreach (RecordContainer container in _activeContainers)
            {
                foreach (KeyValuePair<string, Record> kvp in container.EachRecord)
                {
                    Record record = kvp.Value;
                    if (!record.IsDirty) { continue; }

                    foreach (KeyValuePair<string, RecordElement> kvpElements in kvp.Value.EachElement)
                    {
                        RecordElement element = kvpElements.Value;
                        if (element.State == RecordElement.ChangeState.None) { continue; }
                        ElementMeta meta = element.Meta as ElementMeta;
                        if (meta == null) { continue; }
                        if ((int)meta.MinPermanence < (int)RecordPermanence.Disk) { continue; }

                        switch (element.State)
                        {
                            case RecordElement.ChangeState.NeedsSerialization:
                                element.SerializeToTable();
                                break;
                        }
                    }

                    record.ValidateDirty();
                }
            }

            DoDiskWrite();
            DeactivateTempContainers();
        }

        public void SaveEndOfLevel()
        {
            if (_saveRoutine != null) { StopCoroutine(_saveRoutine); _saveRoutine = null; }

            if (ActiveLevelContainer == null) { SetActiveLevelContainer(SceneUtility.GetSceneName()); }

            ProcessEndOfLevel();
            SaveCheckpoint(); // Maybe this kind of work flow cleanup can go into save in some version in the future?

            // Detail: This just doesn't feel right like this... It's supposed to reduce/remove iteration, but like this it seems kind of off as well.
            // It's faster at least I think by 18% to 20%. Definitely a Detail.
            foreach (RecordContainer container in _activeContainers)
            {
                foreach (KeyValuePair<string, Record> kvp in container.EachRecord)
                {
                    Record record = kvp.Value;
                    if (!record.IsDirty) { continue; }

                    TableBucket fromBucket = record.GetOrCreateBucket(RecordPermanenceHelper.GetBucketID(RecordPermanence.Level));
                    TableBucket toBucket = record.GetOrCreateBucket(RecordPermanenceHelper.GetBucketID(RecordPermanence.Disk)); // This allocates

                    foreach (KeyValuePair<string, RecordElement> kvpElements in kvp.Value.EachElement)
                    {
                        ProcessElementState(kvp.Value, kvpElements.Value, fromBucket, toBucket, RecordPermanence.Disk, false);
                    }

                    record.ValidateDirty();
                }
            }

            DoDiskWrite();
            DeactivateTempContainers();
        }

        private void DoDiskWrite()
        {
            // maybe we should serialize these seperately... we should probably serialize "by save point"
            ProfileStats.RewardGlobalCoinStat();
            _diskSerializer.Write(_recordManager, RecordPermanenceHelper.GetBucketID(RecordPermanence.Disk));
        }

        private void OnReadComplete(StreamError error)
        {
            int oldCoins = 0;
            if (ProfileStats != null)
            {
                oldCoins = ProfileStats.LifetimeCoins.GetIntValue();
            }
            ProfileRecordContainer = _recordManager.GetOrCreateRecordContainer("Profile");
            AddActiveContainer(ProfileRecordContainer);
            Record record = ProfileRecordContainer.GetOrCreateRecord("ProfileStats");

            ElementRegister register = new ElementRegister(this, record);
            RecordStatManager profileStatManager = new RecordStatManager(register);
            ProfileStats = new SuperLuckyProfileStats(profileStatManager);
            ProfileStatManager = profileStatManager;

            // Will be false if the player has upgraded to a new version
            if (SaveFileJustWiped)
            {
                ProfileStats.LifetimeCoins.SetValue(oldCoins);
            }

            // These have to be low using the save prioritizer script. DO NOT MAKE MONOBEHAVIOURS UNTIL THEY HAVE NOT DEFAULT INITIALIZED!
            GlobalBlackboard = new Blackboard(true);
            RecordElement blackboardElement = register.RegisterElement("GlobalBlackboard", GlobalBlackboard, RecordPermanence.Disk, RecordPermanence.Disk);
            GlobalBlackboard.SetRecordElement(blackboardElement);

            // Clear out the save state if we are not loading from a save file (ie, creating a new saef file)
            if (!SaveFileJustWiped)
            {
                UnlockableContentManager.Instance.ClearSaveState();
            }
            RecordElement unlockableContent = register.RegisterElement("UnlockManager", UnlockableContentManager.Instance, RecordPermanence.Disk, RecordPermanence.Disk);
            UnlockableContentManager.Instance.SetRecordElement(unlockableContent, SaveFileJustWiped);

            PlayerCostumeManager.Instance.ClearSaveState();
            RecordElement costumeRecordElement = register.RegisterElement("PlayerCostumeManagerv2", PlayerCostumeManager.Instance, RecordPermanence.Disk, RecordPermanence.Disk);
            PlayerCostumeManager.Instance.SetRecordElement(costumeRecordElement);

            string savedSettings = profileStatManager.DiskStats.GetStringStat("PersistentSettings");
            if (!string.IsNullOrEmpty(savedSettings))
            {
                PersistentSettings.Instance.LoadFromString( savedSettings );
            }
            else
            {
                PersistentSettings defaultSettings = new PersistentSettings();
                defaultSettings.InitializeDefaultOverrides();
                SimpleJSON.JSONNode serialized = global::Serialization.SerializeObject(defaultSettings);
                global::Serialization.DeserializeObject( PersistentSettings.Instance, serialized );
            }

            PersistentSettings.Instance.SaveToLocalFile(); // Initializes defaults if needed, either applies baseline or applies settings for override.
            PersistentSettings.Instance.ApplySettings();

            // We are done loading the save file, reset the flag
            SaveFileJustWiped = false;
            
        }

        private void Panic()
        {
            // Whatever... this causes mass re-initialization. If you play testing a later level than main menu, then it should be assumed profile and so on are initialized.
            OnReadComplete(StreamError.DoesNotExist);
        }

        private bool _initialized = false;
        public void ReInitialize()
        {
            _initialized = false;
            Initialize();
        }

        public void Unload()
        {
            _initialized = false;
            _recordManager = null;
            _diskSerializer = null;
            _jsonSerializer = null;
            _levelStatManager = null;
            _activeContainers.Clear();
            _tempContainers.Clear();
            _levelInfo.Clear();
        }

        /// <summary>
        /// This manager must be initialized early, possibly on the main menu or very early on. This is because profile stats need
        /// to be managed for many reasons and previous stats have caused many bugs in progress by taking too long to fully load
        /// and thus preventing progress from being made when needed.
        /// </summary>
        public void Initialize()
        {
            if (_initialized) { return; }
            _initialized = true;

            _recordManager = new RecordManager();
            _recordManager.SetState(InitializationState.Initializing);
            
            _diskSerializer = new RecordManagerStorageSerializer();
            _jsonSerializer = new RecordManagerJsonSerializer();

            _diskSerializer.Read(_recordManager, RecordPermanenceHelper.GetBucketID(RecordPermanence.Disk), OnReadComplete);
        }

        private RecordManager _recordManager;
        private IRecordManagerSerializer _diskSerializer;
        private RecordManagerJsonSerializer _jsonSerializer;

        private void Awake()
        {
            Instance = this;
        }

        public class LevelInfo{
            
            public LevelInfo(RecordStatManager manager, SuperLuckyLevelStats levelStats)
            {
                LevelRecordStatManager = manager;
                LevelStats = levelStats;
            }

            public RecordStatManager LevelRecordStatManager { get; private set; }
            public SuperLuckyLevelStats LevelStats { get; private set; }
        }
    }

    public class TableBucket
    {
        public TableBucket(Record parentRecord)
        {
            ParentRecord = parentRecord;
        }

        public Record ParentRecord { get; private set; }

        public void MarkDirty()
        {
            if (ParentRecord != null) { ParentRecord.MarkDirty(); }
        }

        private Dictionary<string, ObjectTable> _tables = new Dictionary<string, ObjectTable>();
        public int TableCount { get { return _tables.Count; } }

        public IEnumerable<KeyValuePair<string, ObjectTable>> EachTable
        {
            get
            {
                foreach (KeyValuePair<string, ObjectTable> kvp in _tables) { yield return kvp; }
            }
        }

        public void CopyFrom(TableBucket bucket)
        {
            foreach(KeyValuePair<string, ObjectTable> kvp in bucket._tables)
            {
                GetOrCreateTable(kvp.Key, kvp.Value);
            }
        }

        public void Clear()
        {
            foreach (KeyValuePair<string, ObjectTable> kvp in _tables)
            {
                kvp.Value.Erase();
            }
        }

        public void ReplaceWith(TableBucket bucket)
        {
            List<string> tablesToDelete = null;
            foreach (KeyValuePair<string, ObjectTable> kvp in _tables)
            {
                ObjectTable otherTable = bucket.GetExistingTable(kvp.Key);
                if (otherTable != null) { kvp.Value.CopyTable(otherTable); }
                else
                {
                    if (tablesToDelete == null) { tablesToDelete = new List<string>(); }
                    tablesToDelete.Add(kvp.Key);
                }
            }

            if (tablesToDelete != null)
            {
                for (int i = 0; i < tablesToDelete.Count; i++)
                {
                    _tables.Remove(tablesToDelete[i]);
                }
            }
        }

        public ObjectTable GetExistingTable(string id)
        {
            ObjectTable table;
            _tables.TryGetValue(id, out table);
            return table;
        }

        public ObjectTable GetOrCreateTable(string id, ObjectTable toCopy = null)
        {
            ObjectTable table;

            _tables.TryGetValue(id, out table);
            if(table == null)
            {
                table = new ObjectTable(this, toCopy);
                _tables[id] = table;
            }
            else
            {
                if (toCopy != null)
                {
                    table.CopyTable(toCopy);
                }
            }

            return table;
        }
    }
}
