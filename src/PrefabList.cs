/*
 * Loads lists of prefab paths from JSON assets through GameDB and caches one PrefabList per path
 * in a static dictionary with case-insensitive keys. Repeated GetList calls for a path reuse the
 * parsed list until ClearCachedLists empties the cache. The JSON is either a plain array of
 * strings or an object whose "list" array gets an optional "prefix" put before each entry. Callers
 * pick a random entry with RandomName or spawn it through GameDB.CreatePrefab.
 */
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using Melbetix;
using Melbetix.Unity.Debug;

public class PrefabList
{
    private static Dictionary<string, PrefabList> _prefabListsByName = new Dictionary<string, PrefabList>(System.StringComparer.OrdinalIgnoreCase);

    private List<string> _prefabsByName = new List<string>();

    private PrefabList(string jsonPath)
    {
        var json = GameDB.LoadJSONAsset(jsonPath);

        if (json != null)
        {
            var prefix = string.Empty;

            if (json is JSONClass)
            {
                var prefixJson = json["prefix"];

                if (prefixJson != null && (string.IsNullOrEmpty(prefixJson.Value) == false))
                {
                    prefix = prefixJson.Value;
                }

                // From here json holds the "list" member, so an object whose list is not an array
                // ends in the error branch below.
                json = json["list"];
            }

            if (json is JSONArray)
            {
                foreach (JSONNode node in json as JSONArray)
                {
                    // Empty strings are skipped, so Count can be smaller than the array length.
                    if (string.IsNullOrEmpty(node.Value) == false)
                    {
                        _prefabsByName.Add(prefix + node.Value);
                    }
                }
            }
            else
            {
                DebugMelbetix.LogError(jsonPath + " is not a JSONArray.");
            }
        }
    }

    public static void ClearCachedLists()
    {
        _prefabListsByName.Clear();
    }

    public static PrefabList GetList(string jsonPath)
    {
        PrefabList list;

        // A path whose asset was missing or malformed is cached too, as an empty list, so later
        // calls do not load it again.
        if (_prefabListsByName.TryGetValue(jsonPath, out list) == false)
        {
            list = new PrefabList(jsonPath);

            _prefabListsByName.Add(jsonPath, list);
        }

        return list;
    }

    public IEnumerable<string> PrefabNames
    {
        get
        {
            return _prefabsByName;
        }
    }

    public int Count
    {
        get
        {
            return _prefabsByName.Count;
        }
    }

    public string RandomName()
    {
        // The int overload of Random.Range excludes its upper bound: with 3 names the index is 0,
        // 1 or 2, and an empty list gives null.
        return (_prefabsByName.Count > 0) ? _prefabsByName[Random.Range(0, _prefabsByName.Count)] : null;
    }

    public GameObject CreateRandomPrefab(Vector3 position, Quaternion rotation)
    {
        var prefabPath = RandomName();

        if (string.IsNullOrEmpty(prefabPath) == false)
        {
            return GameDB.CreatePrefab(prefabPath, position, rotation);
        }

        return null;
    }

    public GameObject CreateRandomPrefab(Vector3 position = default(Vector3))
    {
        return CreateRandomPrefab(position, Quaternion.identity);
    }
}
