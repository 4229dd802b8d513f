/*
 * Loads and saves a RecordManager through one file path, wrapping a FileStream in a BinaryReader
 * or BinaryWriter that is handed to the base class. The base class's ReadRecordManager and
 * WriteRecordManager then do the encoding. Reading a missing file marks the manager as Error and
 * reports DoesNotExist.
 */
using Melbetix.SuperLucky.Storage;
using System;
using System.IO;
using UnityEngine;
using Melbetix.Unity.Debug;

namespace Melbetix.SuperLucky.Records.Serialization.Binary
{
    public class RecordManagerFileStreamSerializer : RecordManagerBinarySerializer
    {
		public string FilePath { get; private set; }

		public RecordManagerFileStreamSerializer(string path)
		{
			FilePath = path;
		}

        public override void Read(RecordManager toRead, string destinationBucket, Action<StreamError> onComplete)
        {
            if (File.Exists(FilePath))
            {
                var stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read);
                // The reader is set on the base class before ReadRecordManager, which reads
                // through it.
                SetReader(new BinaryReader(stream));
                ReadRecordManager(toRead, destinationBucket);
                stream.Close();

                // The state becomes Initialized only after the whole read finishes, and onComplete
                // may be null.
                toRead.SetState(Storage.InitializationState.Initialized);
                if (onComplete != null)
                    onComplete(StreamError.None);
            }
            else
            {
                toRead.SetState(Storage.InitializationState.Error);
                if (onComplete != null)
                    onComplete(StreamError.DoesNotExist);
            }
        }

        public override void Write(RecordManager toWrite, string sourceBucket)
        {
            // FileMode.Create truncates an existing file, so each write replaces all previous
            // contents.
            var stream = new FileStream(FilePath, FileMode.Create, FileAccess.Write);
            SetWriter(new BinaryWriter(stream));
            WriteRecordManager(toWrite, sourceBucket);
            stream.Close();
        }
    }
}
