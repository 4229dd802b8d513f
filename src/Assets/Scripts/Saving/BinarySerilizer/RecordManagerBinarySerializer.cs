/*
 * Writes a RecordManager's containers, records, buckets and tables to a BinaryWriter and reads
 * them back from a BinaryReader. Subclasses supply the streams through SetReader and SetWriter and
 * implement the public Read and Write. The layout is a version int and a container count, then for
 * each container its id and a count of records, each record with its id and one bucket of named
 * tables, and each table a count of tagged values. Each value is a one-byte DataType tag followed
 * by its payload, so every read step must mirror the matching write step in order and size. Only
 * the named source bucket of each record is written, and on reading it is restored into the given
 * destination bucket.
 */
using Melbetix.SuperLucky.Storage;
using System;
using System.IO;
using UnityEngine;
using Melbetix.Unity.Debug;

namespace Melbetix.SuperLucky.Records.Serialization.Binary
{
    public abstract class RecordManagerBinarySerializer : IRecordManagerSerializer
    {
        /// <summary>
        /// Written first. ReadRecordManager stops without reading anything else when the stored
        /// number differs.
        /// </summary>
        public const int FormatVersion = 1;
        /// <summary>
        /// Both streams are null until a subclass calls SetReader or SetWriter. Each read or write
        /// helper below needs the matching stream to be set.
        /// </summary>
        BinaryReader _reader;
        BinaryWriter _writer;

        void WriteVector2(Vector2 v)
        {
            _writer.Write(v.x);
            _writer.Write(v.y);
        }

        void WriteVector3(Vector3 v)
        {
            _writer.Write(v.x);
            _writer.Write(v.y);
            _writer.Write(v.z);
        }

        void WriteVector4(Vector4 v)
        {
            _writer.Write(v.x);
            _writer.Write(v.y);
            _writer.Write(v.z);
            _writer.Write(v.w);
        }

        void WriteQuaternion(Quaternion q)
        {
            _writer.Write(q.x);
            _writer.Write(q.y);
            _writer.Write(q.z);
            _writer.Write(q.w);
        }

        /// <summary>
        /// Uses Matrix4x4's single-index indexer. ReadMatrix4x4 fills the same indexes in the same
        /// order, so the matrix round-trips whatever layout the indexer uses.
        /// </summary>
        void WriteMatrix4x4(Matrix4x4 matrix)
        {
            for (int i = 0; i < 16; i++)
            {
                _writer.Write(matrix[i]);
            }
        }

        void WriteColor(Color color)
        {
            _writer.Write(color.r);
            _writer.Write(color.g);
            _writer.Write(color.b);
            _writer.Write(color.a);
        }

        /// <summary>
        /// Color32 components are bytes, so this writes 4 bytes instead of the 16 that WriteColor
        /// writes. ReadColor32 reads them back with ReadByte.
        /// </summary>
        void WriteColor32(Color32 color)
        {
            _writer.Write(color.r);
            _writer.Write(color.g);
            _writer.Write(color.b);
            _writer.Write(color.a);
        }

        Vector2 ReadVector2()
        {
            // C# evaluates arguments from left to right, so the first ReadSingle fills x and the
            // second fills y, matching the write order. The other Read helpers depend on the same
            // rule.
            return new Vector2(_reader.ReadSingle(), _reader.ReadSingle());
        }

        Vector3 ReadVector3()
        {
            return new Vector3(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle());
        }

        Vector4 ReadVector4()
        {
            return new Vector4(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle());
        }

        Quaternion ReadQuaternion()
        {
            return new Quaternion(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle());
        }

        Matrix4x4 ReadMatrix4x4()
        {
            var result = new Matrix4x4();
            for (int i = 0; i < 16; i++)
            {
                result[i] = _reader.ReadSingle();
            }
            return result;
        }

        Color ReadColor()
        {
            return new Color(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle());
        }

        Color32 ReadColor32()
        {
            return new Color32(_reader.ReadByte(), _reader.ReadByte(), _reader.ReadByte(), _reader.ReadByte());
        }

        /// <summary>
        /// The tag comes from DataTypes.GetFromObject. A non-null value that maps to Null is an
        /// unsupported type, and the method throws before writing anything, so no stray tag is left
        /// in the stream. A null value writes only the tag byte. For example, an int 7 writes its
        /// tag byte followed by 4 bytes.
        /// </summary>
        void WriteObject(object value)
        {
            var dataType = DataTypes.GetFromObject(value);
            if (value != null && dataType == Records.Serialization.DataType.Null)
            {
                throw new NotImplementedException(string.Format("Type {0} is not supported as a primitive data type.", value.GetType()));
            }
            _writer.Write((byte) dataType);
            switch (dataType)
            {
                case Records.Serialization.DataType.Null:
                break;

                case Records.Serialization.DataType.Bool:
                _writer.Write((bool) value);
                break;

                case Records.Serialization.DataType.Byte:
                _writer.Write((byte) value);
                break;

                case Records.Serialization.DataType.Char:
                // BinaryWriter writes a char using its encoding, so the reader must be built with
                // the same encoding for ReadChar to match.
                _writer.Write((char) value);
                break;

                case Records.Serialization.DataType.Short:
                _writer.Write((short) value);
                break;

                case Records.Serialization.DataType.UShort:
                _writer.Write((ushort) value);
                break;

                case Records.Serialization.DataType.Int:
                _writer.Write((int) value);
                break;

                case Records.Serialization.DataType.UInt:
                _writer.Write((uint) value);
                break;
                case Records.Serialization.DataType.Long:
                _writer.Write((long) value);
                break;

                case Records.Serialization.DataType.ULong:
                _writer.Write((ulong) value);
                break;

                case Records.Serialization.DataType.Float:
                _writer.Write((float) value);
                break;

                case Records.Serialization.DataType.Double:
                _writer.Write((double) value);
                break;

                case Records.Serialization.DataType.String:
                // BinaryWriter writes a length prefix before the string's bytes, and ReadString on
                // the reader side uses that prefix.
                _writer.Write((string) value);
                break;

                case Records.Serialization.DataType.Vector2:
                WriteVector2((Vector2) value);
                break;

                case Records.Serialization.DataType.Vector3:
                WriteVector3((Vector3) value);
                break;

                case Records.Serialization.DataType.Vector4:
                WriteVector4((Vector4) value);
                break;

                case Records.Serialization.DataType.Quaternion:
                WriteQuaternion((Quaternion) value);
                break;

                case Records.Serialization.DataType.Matrix4x4:
                WriteMatrix4x4((Matrix4x4) value);
                break;

                case Records.Serialization.DataType.Color:
                WriteColor((Color) value);
                break;

                case Records.Serialization.DataType.Color32:
                WriteColor32((Color32) value);
                break;

                // Reached when a tag exists in DataType but has no case here.
                default:
                throw new NotImplementedException(string.Format("DataType {0} is not supported by writer in RecordManagerBinarySerializer.", value.GetType()));
            }
            return;
        }

        /// <summary>
        /// Returns a boxed value of the exact type that was written, so a short comes back as a
        /// short and a Color32 as a Color32. Callers casting the result must use that type.
        /// </summary>
        object ReadObject()
        {
            var dataType = (DataType) _reader.ReadByte();
            switch (dataType)
            {
                // A Null tag has no payload, which matches WriteObject writing only the tag.
                case DataType.Null:
                {
                    return null;
                }

                case DataType.Bool:
                {
                    return _reader.ReadBoolean();
                }

                case DataType.Byte:
                {
                    return _reader.ReadByte();
                }

                case DataType.Char:
                {
                    return _reader.ReadChar();
                }

                case DataType.Short:
                {
                    return _reader.ReadInt16();
                }

                case DataType.UShort:
                {
                    return _reader.ReadUInt16();
                }

                case DataType.Int:
                {
                    return _reader.ReadInt32();
                }

                case DataType.UInt:
                {
                    return _reader.ReadUInt32();
                }

                case DataType.Long:
                {
                    return _reader.ReadInt64();
                }

                case DataType.ULong:
                {
                    return _reader.ReadUInt64();
                }

                case DataType.Float:
                {
                    return _reader.ReadSingle();
                }

                case DataType.Double:
                {
                    return _reader.ReadDouble();
                }

                case DataType.String:
                {
                    return _reader.ReadString();
                }

                case DataType.Vector2:
                {
                    return ReadVector2();
                }

                case DataType.Vector3:
                {
                    return ReadVector3();
                }

                case DataType.Vector4:
                {
                    return ReadVector4();
                }

                case DataType.Quaternion:
                {
                    return ReadQuaternion();
                }

                case DataType.Matrix4x4:
                {
                    return ReadMatrix4x4();
                }

                case DataType.Color:
                {
                    return ReadColor();
                }

                case DataType.Color32:
                {
                    return ReadColor32();
                }

                default:
                // An unknown tag ends reading here, because the payload size cannot be known and
                // the stream cannot be resynchronised.
                throw new NotImplementedException(string.Format("DataType {0} is not supported by reader in RecordManagerBinarySerializer.", dataType));
            }
        }

        public void WriteTable(ObjectTable table)
        {
            // The count is written before the values, and ReadTable reads exactly this many
            // values. ObjectCount must therefore equal the number of values the loop below gets
            // from the reading stream.
            _writer.Write(table.ObjectCount);
            var stream = table.OpenForReading();
            while (stream.HasRoom)
            {
                WriteObject(stream.ReadOne());
            }
        }

        public void ReadTable(ObjectTable table)
        {
            // The stored count alone decides how many values are read into the table.
            var count = _reader.ReadInt32();

            var stream = table.OpenForWriting();
            for (var i = 0; i < count; i++)
            {
                stream.WriteOne(ReadObject());
            }
        }

        public void WriteBucket(TableBucket bucket)
        {
            _writer.Write(bucket.TableCount);
            foreach (var table in bucket.EachTable)
            {
                // The table name comes before its contents, matching ReadBucket, which reads the
                // name and then fills the table with that name.
                _writer.Write(table.Key);
                WriteTable(table.Value);
            }
        }

        public void ReadBucket(TableBucket bucket)
        {
            var tableCount = _reader.ReadInt32();
            for (var i = 0; i < tableCount; i++)
            {
                var tableName = _reader.ReadString();
                var table = bucket.GetOrCreateTable(tableName, null);
                ReadTable(table);
            }
        }

        /// <summary>
        /// Records are filtered first so that the count written matches the entries that follow.
        /// With 5 records where 2 have a non-empty source bucket, this writes 2 and then those two
        /// records.
        /// </summary>
        public void WriteRecordContainer(RecordContainer container, string sourceBucket)
        {
            var records = new System.Collections.Generic.List<Record>();
            
            foreach(var kvp in container.EachRecord)
            {
                var bucket = kvp.Value.GetBucket(sourceBucket);
                if (bucket != null && bucket.TableCount > 0)
                {
                    records.Add(kvp.Value);
                }
            }

            // Entry format is the record ID followed by its bucket, in the same order
            // ReadRecordContainer reads them.
            _writer.Write(records.Count);
            for (var i = 0; i < records.Count; i++)
            {
                var record = records[i];
                _writer.Write(record.ID);
                WriteBucket(record.GetBucket(sourceBucket));
            }
        }

        public void ReadRecordContainer(RecordContainer container, string destinationBucket)
        {
            // Records and buckets are fetched or created by ID, so reading adds to an existing
            // container rather than replacing it.
            var count = _reader.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var id = _reader.ReadString();
                var record = container.GetOrCreateRecord(id, null);
                ReadBucket(record.GetOrCreateBucket(destinationBucket));
            }
        }
        
        /// <summary>
        /// On a version mismatch the error is logged and the method returns with toRead unchanged
        /// and the rest of the stream unread.
        /// </summary>
        protected void ReadRecordManager(RecordManager toRead, string destinationBucket)
        {
            var version = _reader.ReadInt32();
            if (version != FormatVersion)
            {
                DebugMelbetix.LogErrorFormat("Version mismatch in binary save file! Got {0}, expected {1}", version, FormatVersion);
                return;
            }

            var containerCount = _reader.ReadInt32();
            for (var i = 0; i < containerCount; i++)
            {
                var id = _reader.ReadString();
                var container = toRead.GetOrCreateRecordContainer(id);
                ReadRecordContainer(container, destinationBucket);
            }
        }
        
        /// <summary>
        /// Writes the count of all containers. A container whose records are all filtered out still
        /// writes its id and a record count of 0.
        /// </summary>
        protected void WriteRecordManager(RecordManager toWrite, string sourceBucket)
        {
            _writer.Write(FormatVersion);
            // ReadRecordManager loops over this count, so it must match the number of containers
            // the loop below enumerates.
            _writer.Write(toWrite.ContainerCount);
            foreach (var container in toWrite.EachContainer)
            {
                _writer.Write(container.Key);
                WriteRecordContainer(container.Value, sourceBucket);
            }
        }

        /// <summary>
        /// Subclasses set the stream before calling ReadRecordManager or WriteRecordManager.
        /// </summary>
        protected void SetReader(BinaryReader reader)
        {
            _reader = reader;
        }

        protected void SetWriter(BinaryWriter writer)
        {
            _writer = writer;
        }

        /// <summary>
        /// Subclasses report the outcome through onComplete with a StreamError.
        /// </summary>
        public abstract void Read(RecordManager toRead, string destinationBucket, Action<StreamError> onComplete);

        public abstract void Write(RecordManager toWrite, string sourceBucket);
    }

}
