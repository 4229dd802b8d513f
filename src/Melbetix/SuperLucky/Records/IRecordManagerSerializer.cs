namespace Melbetix.SuperLucky.Records
{    // Reads the record manager's containers into a bucket and writes them out of one.
    public interface IRecordManagerSerializer
    {
        void Read(RecordManager toRead, string destinationBucket, System.Action<Storage.StreamError> onComplete);
        void Write(RecordManager toWrite, string sourceBucket);
    }
}
