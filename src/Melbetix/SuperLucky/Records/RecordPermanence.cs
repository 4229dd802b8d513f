namespace Melbetix.SuperLucky.Records
{
    // How long a record element's state lasts, shortest first: until the next death (checkpoint), until the level
    // ends, or on disk. Kept values are copied upwards from the shortest bucket to the longest.
    public enum RecordPermanence
    {
        Checkpoint,
        Level,
        Disk,
        InThisCheckpoint = Checkpoint
    }

    // Reads the record manager's containers into a bucket and writes them out of one.
    public interface IRecordManagerSerializer
    {
        void Read(RecordManager toRead, string destinationBucket, System.Action<Storage.StreamError> onComplete);
        void Write(RecordManager toWrite, string sourceBucket);
    }
}
