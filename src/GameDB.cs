// The game's data files and prefabs: JSON and text from the streaming assets folder or from full paths, prefabs from Resources/Prefabs.
using System;
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using UnityEngine;

public static class GameDB
{
    public const string PrefabFolder = "Prefabs/";

    /// <summary>
    /// The leading slash is trimmed because Path.Combine returns a rooted second part alone;
    /// "/levels/a.json" becomes the file under streaming assets.
    /// </summary>
    private static string AssetPath(string path)
    {
        return Path.Combine(Application.streamingAssetsPath, path.TrimStart('/', '\\'));
    }

    public static string LoadStringFromPath(string fullPath)
    {
        // A missing file gives null instead of throwing.
        return File.Exists(fullPath) ? File.ReadAllText(fullPath) : null;
    }

    public static string LoadStringAsset(string path)
    {
        return LoadStringFromPath(AssetPath(path));
    }

    public static JSONNode ParseJSON(string text, bool reportErrors)
    {
        try
        {
            return JSON.Parse(text);
        }
        catch (Exception e)
        {
            // A parse exception always results in null; the flag only decides whether it is
            // logged.
            if (reportErrors)
            {
                Debug.LogException(e);
            }
            return null;
        }
    }

    public static JSONNode LoadJSONFromPath(string fullPath)
    {
        // Parse exceptions are always logged on this path.
        return ParseJSON(LoadStringFromPath(fullPath), true);
    }

    public static JSONNode LoadJSONAsset(string path)
    {
        return LoadJSONFromPath(AssetPath(path));
    }

    public static void SaveJSONWithPath(JSONNode json, string fullPath)
    {
        // Creates the whole folder chain first; a null json writes an empty file.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fullPath)));
        File.WriteAllText(fullPath, json == null ? string.Empty : json.ToString());
    }

    public static void SaveJSONAsset(JSONNode json, string path)
    {
        SaveJSONWithPath(json, AssetPath(path));
    }

    // A save record (profile, settings) read from its file in the save folder.
    public static T LoadJSONRecord<T>(string sourceFile) where T : JSONPersistenceRecord, new()
    {
        // The record is created for its file and then filled from it; both steps belong to the
        // record type.
        T record = JSONPersistenceRecord.Create<T>(sourceFile);
        record.LoadFromFile();
        return record;
    }

    // Lower-cases every object key, all the way down, as the serializer's field names expect.
    public static void ConvertJSONKeyCase(JSONNode node)
    {
        var obj = node as JSONClass;
        if (obj != null)
        {
            // The pairs are copied first so that the object is not changed while it is being
            // enumerated.
            var items = new List<KeyValuePair<string, JSONNode>>();
            foreach (var item in obj)
            {
                items.Add(item);
            }
            foreach (var item in items)
            {
                string lower = item.Key.ToLowerInvariant();
                // Keys that are already lower-case are left alone. If "Name" and "name" both
                // exist, the mixed-case key's value ends up under "name" in either order, because
                // the lower-case entry is never written.
                if (lower != item.Key)
                {
                    obj.Remove(item.Key);
                    obj[lower] = item.Value;
                }
            }
        }
        if (node != null)
        {
            // Recursing over every child, arrays included, reaches objects nested inside lists.
            foreach (JSONNode child in node.Children)
            {
                ConvertJSONKeyCase(child);
            }
        }
    }

    public static GameObject GetPrefab(string path)
    {
        // An empty path returns null without a Resources lookup.
        return string.IsNullOrEmpty(path) ? null : Resources.Load<GameObject>(PrefabFolder + path);
    }

    public static GameObject GetPrefab(string path, GameObject prefab)
    {
        // A prefab that is passed in wins over the path.
        return prefab != null ? prefab : GetPrefab(path);
    }

    public static GameObject CreatePrefab(string path)
    {
        return CreatePrefab(path, Vector3.zero, Quaternion.identity);
    }

    public static GameObject CreatePrefab(string path, Vector3 position)
    {
        return CreatePrefab(path, position, Quaternion.identity);
    }

    public static GameObject CreatePrefab(string path, Vector3 position, Quaternion rotation)
    {
        GameObject prefab = GetPrefab(path);
        if (prefab == null)
        {
            // Logs the full Resources path and returns null instead of throwing.
            Debug.LogError("GameDB: no prefab at " + PrefabFolder + path);
            return null;
        }
        return UnityEngine.Object.Instantiate(prefab, position, rotation);
    }
}
