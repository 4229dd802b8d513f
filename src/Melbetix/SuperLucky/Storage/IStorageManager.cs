using System;

namespace Melbetix.SuperLucky.Storage
{
    // The platform's save storage: started once a user is known, it reads and writes whole save files by key.
    public interface IStorageManager
    {
        InitializationState GetState();
        void Initialize();
        void Unload();
        void DeleteSave();
        void Read(string key, Action<System.IO.Stream> callback);
        void Write(string key, System.IO.Stream stream);
    }

    // One open stream of a storage manager.
    public interface IStreamHandler
    {
        StreamError GetStreamError();
        InitializationState GetStreamState();
        StorageMode GetMode();
        void NotifyUsed();
        void Read(string key, string container, Action<System.IO.Stream> callback);
        void Write(string key, string container, System.IO.Stream stream);
    }
}
