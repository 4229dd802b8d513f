/*
 * Groups named table buckets and named record elements under one ID, along with a meta object and
 * a dirty flag. Elements are created on demand, each bound to a table named after its own ID
 * inside the bucket passed as active when it is first created. That first request also creates the
 * bucket and table if they don't exist yet. MarkDirty sets the flag, and ValidateDirty clears it
 * only once every element reports a change state of None.
 */
using System.Collections.Generic;
using Melbetix.SuperLucky.Records;

namespace Melbetix.SuperLucky.Records
{
    public class Record
    {
        private Dictionary<string, TableBucket> _bucketsByID = new Dictionary<string, TableBucket>();
        private Dictionary<string, RecordElement> _recordElements = new Dictionary<string, RecordElement>();

        public Record(RecordContainer parent, string id, object meta)
        {
            ParentRecordContainer = parent;
            ID = id;
            Meta = meta;
        }

        public RecordContainer ParentRecordContainer { get; private set; }
        public string ID { get; private set; }

        public object Meta { get; private set; }

        public bool IsDirty { get; private set; }

        /// <summary>
        /// A record with no elements is cleared here as soon as it is dirty.
        /// </summary>
        public void ValidateDirty()
        {
            if (!IsDirty)
                return;
            foreach (var element in _recordElements)
            {
                if (element.Value.State != RecordElement.ChangeState.None)
                {
                    return;
                }
            }

            IsDirty = false;
        }


        public void MarkDirty()
        {
            IsDirty = true;
        }

        #region Enumeration

        /// <summary>
        /// Enumerates the live dictionary lazily, so adding a bucket during the loop invalidates
        /// the enumerator.
        /// </summary>
        public IEnumerable<KeyValuePair<string, TableBucket>> EachBucket
        {
            get
            {
                foreach (var kvp in _bucketsByID)
                    yield return kvp;
            }
        }

        public IEnumerable<KeyValuePair<string, RecordElement>> EachElement
        {
            get
            {
                foreach (var kvp in _recordElements)
                    yield return kvp;
            }
        }

        #endregion

        public void SetMeta(object newMeta)
        {
            Meta = newMeta;
        }

        public TableBucket GetBucket(string bucketId)
        {
            _bucketsByID.TryGetValue(bucketId, out var result);
            return result;
        }

        /// <summary>
        /// The new bucket gets this record as its owner, which is how table writes reach it.
        /// </summary>
        public TableBucket GetOrCreateBucket(string bucketId)
        {
            _bucketsByID.TryGetValue(bucketId, out var result);

            if (result == null)
            {
                result = new TableBucket(this);
                _bucketsByID[bucketId] = result;
            }

            return result;
        }

        /// <summary>
        /// Nothing happens if fromID is unknown. Otherwise toID is created if needed and filled
        /// from the source.
        /// </summary>
        public void CopyBucket(string fromID, string toID)
        {
            var source = GetBucket(fromID);
            if (source != null)
            {
                var target = GetOrCreateBucket(toID);

                target.CopyFrom(source);
            }
        }

        #region Elements

        public RecordElement GetElement(string id)
        {
            _recordElements.TryGetValue(id, out var result);
            return result;
        }

        /// <summary>
        /// An existing element keeps its first table and serializer, even if later calls pass a
        /// different activeBucket or serializer. Only meta is replaced on every call.
        /// </summary>
        public RecordElement GetOrCreateElement(string id, string activeBucket, ISerializeToObjectTable serializer,
            object meta)
        {
            _recordElements.TryGetValue(id, out var result);
            if (result == null)
            {
                result = new RecordElement(id, GetOrCreateBucket(activeBucket).GetOrCreateTable(id, null), serializer);
                _recordElements[id] = result;
            }

            result.SetMeta(meta);
            return result;
        }

        #endregion
    }
}
