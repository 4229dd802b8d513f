/*
 * Keeps string-keyed bools in memory and marks the attached record element dirty on each set.
 * SerializeToObjectTable writes all pairs out or replaces them on read. Until SetRecordElement is
 * called, sets are kept in memory but nothing is flagged.
 */
using System.Collections.Generic;
using Melbetix.SuperLucky.Records;
using Melbetix.Unity.Debug;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Tracking
{
    // Named flags of the player's progress ("Intro_Finished", secrets found, cutscenes seen), kept in a record element
    // so they are saved with the profile; the global one logs who set each flag.
    public class Blackboard : ISerializeToObjectTable
    {
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        private readonly bool _isGlobal;
        private RecordElement _element;

        public Blackboard(bool isGlobal)
        {
            _isGlobal = isGlobal;
        }

        public void SetRecordElement(RecordElement element)
        {
            _element = element;
        }

        public bool IsBoolTrue(string key)
        {
            bool value;
            // Null, empty and missing keys all read as false. A flag set to false looks the same
            // as one never set.
            return !string.IsNullOrEmpty(key) && _bools.TryGetValue(key, out value) && value;
        }

        public void SetBool(string key, bool value, Component source)
        {
            // Empty or null keys are dropped without logging or storing.
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            if (_isGlobal)
            {
                DebugMelbetix.Log(string.Format("Blackboard: {0} = {1} ({2})", key, value, source != null ? source.name : "?"));
            }
            // Indexer assignment overwrites an existing key instead of throwing on a duplicate.
            _bools[key] = value;
            if (_element != null)
            {
                // Dirty is marked on every set, even when the value did not change.
                _element.MarkDirty();
            }
        }

        public void SerializeToObjectTable(ObjectTable.AccessStream stream)
        {
            int count = _bools.Count;
            // The count comes first in both directions. On write it comes from the dictionary; on
            // read it is filled from the stream before the loop uses it.
            stream.Serialize(ref count);
            if (stream.IsWriting)
            {
                foreach (var kvp in _bools)
                {
                    string key = kvp.Key;
                    bool value = kvp.Value;
                    stream.Serialize(ref key);
                    stream.Serialize(ref value);
                }
                return;
            }
            // Reading replaces every current flag with the saved ones, so flags missing from the
            // save are dropped.
            _bools.Clear();
            for (int i = 0; i < count; i++)
            {
                string key = null;
                bool value = false;
                stream.Serialize(ref key);
                stream.Serialize(ref value);
                // If a key appears twice in the stream, the last value wins.
                _bools[key] = value;
            }
        }
    }
}
