/*
 * Tracks one serializable element over an ObjectTable. MarkDirty flags the element for saving and
 * passes the flag up to the table's parent bucket. SerializeToTable writes through the serializer
 * and records that it has done so, and ClearChangeState resets the state.
 */
namespace Melbetix.SuperLucky.Records
{
    public class RecordElement
    {
        public enum ChangeState
        {
            None,
            NeedsSerialization,
            HasSerialized
        }

        public string ID { get; private set; }

        public ISerializeToObjectTable Serializer { get; private set; }


        public ChangeState State { get; private set; }

        public object Meta { get; private set; }

        public bool IsEmpty => _baseTable.IsEmpty;

        private ObjectTable _baseTable;

        public RecordElement(string id, ObjectTable table, ISerializeToObjectTable serializer)
        {
            ID = id;
            Serializer = serializer;
            _baseTable = table;
        }

        public void SetMeta(object newMeta)
        {
            Meta = newMeta;
        }

        public void SetSerializer(ISerializeToObjectTable serializer)
        {
            Serializer = serializer;
        }

        public void ClearChangeState() => State = ChangeState.None;

        public void MarkDirty()
        {
            State = ChangeState.NeedsSerialization;
            _baseTable.ParentBucket.MarkDirty();
        }

        /// <summary>
        /// Loads values from the table into the serializer. With no serializer or an empty table it
        /// returns early, so the serializer keeps its current values.
        /// </summary>
        public void SerializeFromTable()
        {
            if (Serializer == null)
                return;
            if (_baseTable.IsEmpty)
                return;

            _baseTable.OpenForReading().SerializeClass(Serializer);
        }

        public void SerializeToTable()
        {
            if (Serializer == null)
                return;                                          
            
            // State changes only when a serializer exists; with none, the element keeps its prior
            // state.
            State = ChangeState.HasSerialized;
            _baseTable.OpenForWriting().SerializeClass(Serializer);
        }
    }
}
