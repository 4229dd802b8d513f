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

}
