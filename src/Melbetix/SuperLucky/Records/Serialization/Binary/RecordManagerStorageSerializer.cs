/*
 * Read asks the storage manager for the save file and ends every path through Finish, which sets
 * the record manager's state before reporting the outcome to the callback. Write fills a memory
 * stream through the base class's binary writer and hands the whole stream to storage.
 */
using System;
using System.IO;
using Melbetix.SuperLucky.Storage;
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;

namespace Melbetix.SuperLucky.Records.Serialization.Binary
{
    // Reads and writes the record manager in the binary format through the platform's storage manager, as one save file.
    public class RecordManagerStorageSerializer : RecordManagerBinarySerializer
    {
        public const string SaveFileKey = "SaveFile";

        public override void Read(RecordManager toRead, string destinationBucket, Action<StreamError> onComplete)
        {
            IStorageManager storage = TypeRegistry.Resolve<IStorageManager>();
            if (storage == null)
            {
                // Without a storage manager, the record manager ends in the Error state, unlike
                // the read failures below.
                Finish(toRead, InitializationState.Error, StreamError.GenericError, onComplete);
                return;
            }

            storage.Read(SaveFileKey, stream =>
            {
                if (stream == null)
                {
                    // A new save: nothing stored yet.
                    Finish(toRead, InitializationState.Initialized, StreamError.DoesNotExist, onComplete);
                    return;
                }

                // A read that throws still leaves the manager Initialized, so the caller learns of
                // the failure only from the GenericError passed to onComplete.
                try
                {
                    SetReader(new BinaryReader(stream));
                    ReadRecordManager(toRead, destinationBucket);
                    Finish(toRead, InitializationState.Initialized, StreamError.None, onComplete);
                }
                catch (Exception e)
                {
                    DebugMelbetix.LogError("Save file could not be read: " + e.Message);
                    Finish(toRead, InitializationState.Initialized, StreamError.GenericError, onComplete);
                }
            });
        }

        public override void Write(RecordManager toWrite, string sourceBucket)
        {
            IStorageManager storage = TypeRegistry.Resolve<IStorageManager>();
            if (storage == null)
            {
                // Without a storage manager, the write is skipped with no log and no error.
                return;
            }

            var stream = new MemoryStream();
            SetWriter(new BinaryWriter(stream));
            WriteRecordManager(toWrite, sourceBucket);
            // Rewound so storage reads the bytes from the start; left at the end, the stream would
            // appear empty.
            stream.Position = 0;
            storage.Write(SaveFileKey, stream);
        }

        private static void Finish(RecordManager manager, InitializationState state, StreamError error, Action<StreamError> onComplete)
        {
            // The state is set first so onComplete already sees it; a null onComplete is allowed.
            manager.SetState(state);
            if (onComplete != null)
            {
                onComplete(error);
            }
        }
    }
}
