namespace Melbetix.SuperLucky.Storage
{
    // Where a storage manager, a stream or the record manager is in its start-up.
    public enum InitializationState
    {
        None,
        Initializing,
        Initialized,
        Error
    }

    // What went wrong with a read or write of a storage stream.
    public enum StreamError
    {
        None,
        DoesNotExist,
        GenericError
    }

    // Whether a storage stream is open to read or to write.
    public enum StorageMode
    {
        Read,
        Write
    }
}
