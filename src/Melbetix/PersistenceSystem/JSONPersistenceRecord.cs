/*
 * Base class for save records that are held as a JSONNode in Record and mirrored to a file in the
 * save folder. Create<T> sets SourceFile, which also resolves FullPath. SaveToFile serializes the
 * object into Record through OnSaveToMemory before writing. LoadFromFile and LoadFromString parse
 * JSON into Record and then fill fields through OnLoadFromMemory, a hook that subclasses can
 * override along with OnSaveToMemory.
 */
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;
using SimpleJSON;
using System;
using System.IO;
using UnityEngine;

public class JSONPersistenceRecord
{
    public const string SaveDataFolder = "SCB/SaveData/";

    /// <summary>
    /// This converts a filename to its path in the save data folder (platform-dependent).
    /// </summary>
    public static string ConvertToSavePath(string filename)
    {
        // The useLocalSaveFile config flag selects streamingAssetsPath as the root; otherwise
        // persistentDataPath is used. Backslashes become forward slashes, and since SaveDataFolder
        // ends in a slash the filename is appended directly, e.g. "a.json" becomes
        // <root>/SCB/SaveData/a.json.
        bool useStreamingAssets = ConfigUtility.IsBoolSet("useLocalSaveFile");
        string unityDirectory;
        if (useStreamingAssets)
        {
            unityDirectory = Application.streamingAssetsPath;
        }
        else
        {
            unityDirectory = Application.persistentDataPath;
        }
        unityDirectory = unityDirectory.Replace("\\", "/");
        return Path.Combine(unityDirectory, SaveDataFolder) + filename;
    }

    private string _sourceFile;
    public string SourceFile
    {
        get { return _sourceFile; }
        protected set
        {
            _sourceFile = value;
            // Convert to full path:
            FullPath = ConvertToSavePath(value);
        }
    }

    public string FullPath { get; private set; }

    public JSONNode Record { get; protected set; }

    public static T Create<T>(string sourceFile) where T : JSONPersistenceRecord, new()
    {
        var instance = new T();
        // Assigning through the protected setter also resolves FullPath at creation.
        instance.SourceFile = sourceFile;
        return instance;
    }

    public JSONNode SaveToMemory()
    {
        return Record = OnSaveToMemory();
    }

    protected virtual JSONNode OnSaveToMemory()
    {
        return Serialization.SerializeObject(this);
    }

    public void LoadFromMemory()
    {
        OnLoadFromMemory();
    }

    protected virtual void OnLoadFromMemory()
    {
        // A null Record leaves the fields unchanged.
        if (Record != null)
        {
            Serialization.DeserializeObject(this, Record);
        }
    }

    public virtual void SaveToFile()
    {
        // A record with no resolved path is neither saved nor loaded.
        if (!string.IsNullOrEmpty(FullPath))
        {
            // Save to memory before we write to disk.
            SaveToMemory();
            GameDB.SaveJSONWithPath(Record, FullPath);
        }
    }

    public void LoadFromString(string text)
    {
        // Parse and load failures are logged, not thrown; Record may already hold the new parse if
        // only the field load failed.
        try
        {
            Record = GameDB.ParseJSON(text, true);
            LoadFromMemory();
        }
        catch (Exception e)
        {
            DebugMelbetix.LogException(e);
        }
    }

    public void LoadFromFile()
    {
        if (!string.IsNullOrEmpty(FullPath))
        {
            Record = GameDB.LoadJSONFromPath(FullPath);
            LoadFromMemory();
        }
    }
}
