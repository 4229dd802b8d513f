/*
 * Keeps three stores of named float and string statistics, each bound to a record element under a
 * fixed id, with permanence ranges Checkpoint to Level for run stats, Level to Disk for level
 * stats, and Disk only for disk stats. Stat and StringStat are small key handles that read and
 * write one store. Every change goes through StatStorage, which marks its element dirty, and the
 * element uses SerializeToObjectTable to write the store or to read it back. A store needs an
 * element from Refresh before it is updated, so the constructor runs Refresh(Disk) to bind all
 * three.
 */
using System.Collections.Generic;
using UnityEngine;
using Melbetix.Unity.Debug;

namespace Melbetix.SuperLucky.Records
{
	public class RecordStatManager
	{
        /// <summary>
        /// Element ids under which each store is registered in the register.
        /// </summary>
        public const string RunStatStorage = "RunStats";
        public const string LevelStatStorage = "LevelStats";
        public const string DiskStatStorage = "DiskStats";

        SuperLuckyRecordManager.ElementRegister _register;
        /// <summary>
        /// The stores are created before Refresh because Refresh binds elements to them and may
        /// clear them.
        /// </summary>
        public RecordStatManager(SuperLuckyRecordManager.ElementRegister register)
		{
            LevelPermanentStats = new StatStorage();
            RunStats = new StatStorage();
            DiskStats = new StatStorage();

            _register = register;
            Refresh(RecordPermanence.Disk); 
        }

        public StatStorage LevelPermanentStats { get; private set;}
        public StatStorage RunStats { get; private set;}
        public StatStorage DiskStats { get; private set; }

        public Stat SetupStat(string key, StatStorage storage)
        {
            return new Stat(key, storage);
        }

        public StringStat SetupStringStat(string key, StatStorage storage)
        {
            return new StringStat(key, storage);
        }

        /// <summary>
        /// Compares permanence by the enum's order. Run stats are always re-bound, level stats from
        /// Level upward, and disk stats only for Disk. For example, Refresh(Level) re-binds
        /// RunStats and LevelPermanentStats but leaves DiskStats on its current element.
        /// </summary>
        public void Refresh(RecordPermanence permanence)
        {
            RunStats.SetElement(_register.RegisterElement(RunStatStorage, RunStats, RecordPermanence.Checkpoint, RecordPermanence.Level));
            // Drops in-memory values when the newly bound element reports itself empty, so values
            // from earlier do not carry over. Disk stats are never cleared this way.
            RunStats.ClearIfElementIsEmpty();

            if (permanence >= RecordPermanence.Level)
            {
                LevelPermanentStats.SetElement(_register.RegisterElement(LevelStatStorage, LevelPermanentStats, RecordPermanence.Level, RecordPermanence.Disk));
                LevelPermanentStats.ClearIfElementIsEmpty();
            }

            if (permanence >= RecordPermanence.Disk)
            {
                DiskStats.SetElement(_register.RegisterElement(DiskStatStorage, DiskStats, RecordPermanence.Disk, RecordPermanence.Disk));
            }
        }

        public class StatStorage : ISerializeToObjectTable
        {
            /// <summary>
            /// Float and string stats are kept apart, so the same key can hold one value of each
            /// kind.
            /// </summary>
            Dictionary<string,float> _stats = new Dictionary<string, float>();
            Dictionary<string,string> _stringStats = new Dictionary<string, string>();
            RecordElement _element;

            /// <summary>
            /// Returns a copy. Editing it does not change the store or mark the element dirty.
            /// </summary>
            public Dictionary<string, float> Stats
            {
                get
                {
                    return new Dictionary<string, float>(_stats);
                }
            }

            public Dictionary<string, string> StringStats
            {
                get
                {
                    return new Dictionary<string, string>(_stringStats);
                }
            }

            /// <summary>
            /// Uses one method for both directions. The layout is the float count, then key and
            /// value pairs, then the string count, then its pairs. The count is serialized before
            /// the branch, so when reading, the local count is replaced by the stored one before
            /// the loop uses it.
            /// </summary>
            public void SerializeToObjectTable(ObjectTable.AccessStream stream)
            {
                int count = _stats.Count;
                stream.Serialize(ref count);

                if (stream.IsWriting)
                {
                    foreach(var kvp in _stats)
                    {
                        var key = kvp.Key;
                        var value = kvp.Value;
                        
                        stream.Serialize(ref key);
                        stream.Serialize(ref value);
                    }
                }
                else
                {
                    // Reading replaces the dictionary contents rather than merging into them.
                    _stats.Clear();
                    for (int i = 0; i < count; i++)
                    {
                        string key = null;
                        float value = 0;
                        
                        stream.Serialize(ref key);
                        stream.Serialize(ref value);

                        // The key and value have already been consumed here, so skipping the entry
                        // keeps the stream aligned for the entries that follow.
                        if (string.IsNullOrEmpty(key))
                        {
                            DebugMelbetix.LogError("NULL key in RecordStatManager. Potential loss of data.");
                            continue;
                        }
                        _stats[key] = value;
                    }
                }

                count = _stringStats.Count;

                stream.Serialize(ref count);

                if (stream.IsWriting)
                {
                    foreach(var kvp in _stringStats)
                    {
                        var key = kvp.Key;
                        var value = kvp.Value;
                        
                        stream.Serialize(ref key);
                        stream.Serialize(ref value);
                    }
                }
                else
                {
                    _stringStats.Clear();
                    for (int i = 0; i < count; i++)
                    {
                        string key = null;
                        string value = null;
                        
                        stream.Serialize(ref key);
                        stream.Serialize(ref value);

                        if (string.IsNullOrEmpty(key))
                        {
                            DebugMelbetix.LogError("NULL key in RecordStatManager. Potential loss of data.");

                            continue;
                        }
                        _stringStats[key] = value;
                    }
                }
            }

            public enum UpdateType
            {
                Sum,
                Min,
                Max,
                Replace
            }

            public void SetStat(string key, float value)
            {
                // Empty or null keys are ignored here, but UpdateStat itself does no such check.
                if (string.IsNullOrEmpty(key)) { return; }
                UpdateStat(key, value, UpdateType.Replace);
            }

            public void SetStringStat(string key, string value)
            {
                if (string.IsNullOrEmpty(key)) { return; }
                UpdateStringStat(key, value);
            }

            public float GetStat(string key)
            {
                // A missing key gives 0, the same as a stored 0.
                if (string.IsNullOrEmpty(key)) { return 0; }
                float value;
                if (_stats.TryGetValue(key, out value))
                {
                    return value;
                }
                return 0;
            }

            public string GetStringStat(string key)
            {
                if (string.IsNullOrEmpty(key)) { return null; }
                string value;
                if (_stringStats.TryGetValue(key, out value))
                {
                    return value;
                }
                return null;
            }

            /// <summary>
            /// Sum adds to GetStat, so a missing key starts from 0. Min checks for the key first:
            /// with no entry, a value of 5 stores 5, and a later 3 stores 3. Every branch ends by
            /// marking the element dirty.
            /// </summary>
            public void UpdateStat(string key, float statValue, UpdateType updateType)
            {
                float currentValue = GetStat(key);
                switch (updateType)
                {
                    case UpdateType.Sum:
                    _stats[key] = currentValue + statValue;
                    break;
                    
                    case UpdateType.Min:
                    _stats[key] = _stats.ContainsKey(key) ? Mathf.Min(currentValue, statValue) : statValue;
                    break;

                    case UpdateType.Max:
                    _stats[key] = Mathf.Max(currentValue, statValue);
                    break;

                    case UpdateType.Replace:
                    _stats[key] = statValue;
                    break;
                }
                // Needs SetElement to have been called (Refresh does this), because _element is
                // used without a null check.
                _element.MarkDirty();
            }

            public void UpdateStringStat(string key, string statValue)
            {
                // Unlike SetStringStat, this takes the key without an emptiness check.
                _stringStats[key] = statValue;
                _element.MarkDirty();
            }

            public int GetIntStat(string key)
            {
                // Mathf.RoundToInt rounds halves to the even integer, so 2.5 gives 2 and 3.5 gives
                // 4.
                return Mathf.RoundToInt(GetStat(key));
            }

            public void SetElement(RecordElement element)
            {
                _element = element;
            }

            /// <summary>
            /// Also needs a bound element, because IsEmpty is read from _element.
            /// </summary>
            public void ClearIfElementIsEmpty()
            {
                if (_element.IsEmpty)
                {
                    _stats.Clear();
                    _stringStats.Clear();
                }
            }
        }

        /// <summary>
        /// Holds only a key and a store, with no cached value, so every read goes to the store and
        /// sees changes made through other handles.
        /// </summary>
        public class Stat
        {
            public Stat(string key, StatStorage storage)
            {
                Key = key;
                _storage = storage;
            }

            StatStorage _storage;
            public string Key { get; private set; }

            public void SetValue(float value)
            {
                _storage.SetStat(Key, value);
            }

            public float GetValue()
            {
                return _storage.GetStat(Key);
            }

            public int GetIntValue()
            {
                return Mathf.RoundToInt(GetValue());
            }

            /// <summary>
            /// Reads the value, adds to it and writes it back with Replace. A missing key starts
            /// from 0, so Increment() on it stores 1, and 4 becomes 5.
            /// </summary>
            public void Increment(float howMuch = 1f)
            {
                SetValue(GetValue() + howMuch);
            }
        }

        /// <summary>
        /// String counterpart of Stat. A missing key reads back as null.
        /// </summary>
        public class StringStat
        {
            public StringStat(string key, StatStorage storage)
            {
                Key = key;
                _storage = storage;
            }

            StatStorage _storage;
            public string Key { get; private set; }

            public void SetValue(string value)
            {
                _storage.SetStringStat(Key, value);
            }

            public string GetValue()
            {
                return _storage.GetStringStat(Key);
            }
        }
    }
}
