/*
 * Keeps the record containers of a store keyed by ID, creating them on demand, along with an
 * initialization state that callers read and set without checks. Records are reached through a
 * container ID and then a record ID. A helper maps each RecordPermanence value to the bucket ID
 * string used for it.
 */
using System.Collections.Generic;
using UnityEngine;
using Melbetix.SuperLucky.Storage;

namespace Melbetix.SuperLucky.Records
{
    public class RecordManager
    {
        private Dictionary<string, RecordContainer> _recordBuckets = new Dictionary<string, RecordContainer>();

        private InitializationState _state;

        public RecordManager()
        {
        }

        public int ContainerCount => _recordBuckets.Count;

        public InitializationState GetState()
        {
            return _state;
        }

        public void SetState(InitializationState state)
        {
            _state = state;
        }

        public IEnumerable<KeyValuePair<string, RecordContainer>> EachContainer
        {
            get
            {
                foreach (var kvp in _recordBuckets)
                    yield return kvp;
            }
        }

        /// <summary>
        /// Each ID maps to one container for the manager's lifetime, so repeat calls return the
        /// same instance.
        /// </summary>
        public RecordContainer GetOrCreateRecordContainer(string id)
        {
            _recordBuckets.TryGetValue(id, out var result);

            if (result == null)
            {
                result = new RecordContainer(this, id);
                _recordBuckets[id] = result;
            }

            return result;
        }


        /// <summary>
        /// Creates the container and the record as needed in one call, with the same meta rules as
        /// the container's method.
        /// </summary>
        public Record GetOrCreateRecord(string collectionID, string recordID, object meta = null)
            => GetOrCreateRecordContainer(collectionID).GetOrCreateRecord(recordID, meta);
    }

    public static class RecordPermanenceHelper
    {
        public const string CheckpointBucketID = "checkpoint";
        public const string LevelBucketID = "level";
        public const string DiskBucketID = "disk";
        
        public const string ErrorBucketID = "error";

        public static string GetBucketID(this RecordPermanence permanence)
        {
            switch (permanence)
            {
                case RecordPermanence.Checkpoint: return CheckpointBucketID;
                case RecordPermanence.Level: return LevelBucketID;
                case RecordPermanence.Disk: return DiskBucketID;
                // Any value outside the three known cases maps to the error bucket instead of
                // throwing.
                default: return ErrorBucketID;
            }
        }
        
    }
}
