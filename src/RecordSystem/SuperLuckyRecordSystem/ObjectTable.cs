/*
 * Holds an ordered list of objects that callers read or write slot by slot through a single shared
 * AccessStream cursor. OpenForReading and OpenForWriting reset that cursor to slot 0 and set its
 * direction through a callback the stream handed back at construction, so only the table can move
 * or redirect it. Every write either replaces an existing slot or appends one, then marks the
 * parent bucket dirty. Reads past the end yield null. Because the same stream instance is always
 * returned, opening the table again restarts any pass already in progress.
 */
using System;
using System.Collections.Generic;
using Melbetix.SuperLucky.Records;

namespace Melbetix.SuperLucky.Records
{
    public class ObjectTable
    {
        private List<object> _objects;
        private AccessStream _stream;
        /// <summary>
        /// Bound to the stream's private ResetPosition, which is the only way Position and
        /// IsWriting get changed.
        /// </summary>
        private Action<bool> _streamResetCallback;

        public ObjectTable()
        {
            _stream = new AccessStream(this, out _streamResetCallback);
            _objects = new List<object>();
        }

        public ObjectTable(TableBucket parent, ObjectTable toCopy)
        {
            ParentBucket = parent;
            _stream = new AccessStream(this, out _streamResetCallback);
            // Copies the list of references, not the objects in it. A null toCopy gives an empty
            // table.
            _objects = toCopy != null ? new List<object>(toCopy._objects) : new List<object>();
        }

        public TableBucket ParentBucket { get; private set; }

        public int ObjectCount => _objects.Count;

        public bool IsEmpty => _objects.Count == 0;

        public void MarkDirty()
        {
            if (ParentBucket != null)
                ParentBucket.MarkDirty();
        }

        public void Erase()
        {
            _objects.Clear();
        }

        #region Persistence Interface

        /// <summary>
        /// With 3 objects, position 1 replaces, position 3 appends and position 5 returns false
        /// without marking dirty. Stream writes start at 0 and advance by one each time, so they
        /// never reach the false branch.
        /// </summary>
        private bool WriteObject(object obj, int position)
        {
            if (position < _objects.Count)
            {
                _objects[position] = obj;
            }
            else if (position == _objects.Count)
            {
                _objects.Add(obj);
            }
            else
            {
                return false;
            }

            MarkDirty();

            return true;
        }

        /// <summary>
        /// A negative or past-end position gives null and false instead of throwing.
        /// </summary>
        private bool ReadObject(int position, out object obj)
        {
            if (position >= 0 && position < _objects.Count)
            {
                obj = _objects[position];
                return true;
            }
            else
            {
                obj = null;
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Makes this list match other's. With 5 slots here and 3 in other, slots 4 and then 3 are
        /// removed and slots 0 to 2 are overwritten. Unlike WriteObject, this does not mark
        /// anything dirty.
        /// </summary>
        public void CopyTable(ObjectTable other)
        {
            int count = other._objects.Count;

            if (_objects.Count > count)
            {
                for (int i = _objects.Count - 1; i >= count; i--)
                {
                    _objects.RemoveAt(i);
                }
            }
            else
            {
                // This branch runs only when count is at least the current size, so the new
                // capacity is never below Count.
                _objects.Capacity = count;
            }

            for (int i = 0; i < count; i++)
            {
                if (i < _objects.Count)
                {
                    _objects[i] = other._objects[i];
                }
                else
                {
                    _objects.Add(other._objects[i]);
                }
            }
        }

        public AccessStream OpenForReading()
        {
            _streamResetCallback.Invoke(false);
            return _stream;
        }

        public AccessStream OpenForWriting()
        {
            _streamResetCallback(true);
            return _stream;
        }


        public class AccessStream
        {
            private ObjectTable _table;

            public int Position { get; private set; }
            public bool IsWriting { get; private set; }
            /// <summary>
            /// While reading, this tells whether another stored slot remains.
            /// </summary>
            public bool HasRoom => Position < _table.ObjectCount;

            public AccessStream(ObjectTable table, out Action<bool> resetCallback)
            {
                _table = table;
                resetCallback = ResetPosition;
            }

            public void SerializeClass(ISerializeToObjectTable serializer)
            {
                serializer.SerializeToObjectTable(this);
            }

            /// <summary>
            /// Returns null in writing mode without moving the cursor. In reading mode it advances
            /// even past the end.
            /// </summary>
            public object ReadOne()
            {
                if (IsWriting)
                {
                    return null;
                }

                _table.ReadObject(Position, out var result);
                Position++;
                return result;
            }

            public bool WriteOne(object obj)
            {
                if (!IsWriting)
                {
                    return false;
                }

                _table.WriteObject(obj, Position);
                Position++;

                return true;
            }

            /// <summary>
            /// The cursor advances whether or not the read matched, keeping later fields aligned
            /// with their slots. A slot of another type leaves toSerialize unchanged.
            /// </summary>
            private void SerializeInternal<T>(ref T toSerialize)
            {
                if (IsWriting)
                {
                    _table.WriteObject(toSerialize, Position);
                }
                else
                {
                    if (_table.ReadObject(Position, out object result) && result is T)
                    {
                        toSerialize = (T) result;
                    }
                }

                Position++;
            }

            /// <summary>
            /// These two public overloads limit serialized values to structs and strings.
            /// </summary>
            public void Serialize<T>(ref T toSerialize) where T : struct
                => SerializeInternal(ref toSerialize);

            public void Serialize(ref string toSerialize)
                => SerializeInternal(ref toSerialize);

            private void ResetPosition(bool isWriting)
            {
                Position = 0;
                IsWriting = isWriting;
            }
        }
    }
}
