/*
 * Holds one manager's records keyed by string ID, handing out existing records or creating them on
 * first request, and each record is created with this container as its owner.
 */
using System.Collections.Generic;
using Melbetix.SuperLucky.Records;


namespace Melbetix.SuperLucky.Records
{
    public class RecordContainer
    {
        private Dictionary<string, Record> _records = new Dictionary<string, Record>();

        public RecordContainer(RecordManager parentRecordManager, string id)
        {
            ParentRecordManager = parentRecordManager;
            ID = id;
        }

        public int RecordCount => _records.Count;

        public RecordManager ParentRecordManager { get; private set; }
        public string ID { get; private set; }

        public IEnumerable<KeyValuePair<string, Record>> EachRecord
        {
            get
            {
                foreach (var kvp in _records)
                    yield return kvp;
            }
        }

        /// <summary>
        /// Returns null when no record has the ID.
        /// </summary>
        public Record GetExistingRecord(string id)
        {
            _records.TryGetValue(id, out var result);
            return result;
        }

        /// <summary>
        /// Creates the record on first request. For an existing record, a non-null meta replaces
        /// its meta while null leaves it unchanged, so this call never clears meta.
        /// </summary>
        public Record GetOrCreateRecord(string id, object meta = null)
        {
            _records.TryGetValue(id, out var result);

            if (result == null)
            {
                result = new Record(this, id, meta);
                _records[id] = result;
            }
            else if (meta != null)
            {
                result.SetMeta(meta);
            }

            return result;
        }
    }
}
