using Melbetix.Unity.Debug;
using System.Collections.Generic;

public class LevelProgressionRecord
{
    public int MaximumCollectedPrimary;
    public int LastCollectedPrimary;
    public int MaximumCollectedSpecial;
    public int LastCollectedSpecial;

    public int LastScore;
    public int HighScore;

    public float LastTime;
    public float BestTime;

    public bool Unlocked;
    public bool Bookmarked;
    public bool LevelComplete;
    public bool New = true;

    /// <summary>
    /// Collected items.
    /// This gets saved to the persistence system and is generic.
    /// Keys in this dictionary are compared case-insensitively.
    /// </summary>
    [SerializeWithName("ItemsCollected")]
    private Dictionary<string, bool> _itemsCollected =
        new Dictionary<string, bool>(System.StringComparer.CurrentCultureIgnoreCase);

    /// <summary>
    /// This is a generic dictionary that we can store data for levels. Lower-cases all keys upon get/set.
    /// </summary>
    [SerializeWithName("ExtraData")]
    private Dictionary<string, string> _extraData =
        new Dictionary<string, string>(System.StringComparer.CurrentCultureIgnoreCase);

    public System.Collections.Generic.IEnumerable<string> EachDataKey
    {
        get
        {
            foreach (var kvp in _extraData)
            {
                yield return kvp.Key;
            }
        }
    }

    public string GetString(string key)
    {
        if (string.IsNullOrEmpty(key))
            return null;
        key = key.ToLower();
        string value;
        _extraData.TryGetValue(key, out value);
        return value;
    }

    public void SetString(string key, string value)
    {
        if (string.IsNullOrEmpty(key))
            return;
        key = key.ToLower();
        _extraData[key] = value;
    }

    public T GetValue<T>(string key, T defaultValue = default(T)) where T : System.IComparable
    {
        string stringValue = GetString(key);
        if (string.IsNullOrEmpty(stringValue))
            return defaultValue;
        try
        {
            return (T)System.Convert.ChangeType(stringValue, typeof(T));
        }
        catch (System.Exception e)
        {
            DebugMelbetix.LogException(e);
        }
        return defaultValue;
    }

    public void SetValue(string key, System.IComparable value)
    {
        if (string.IsNullOrEmpty(key))
            return;
        if (value == null)
        {
            SetString(key, null);
        }
        else
        {
            string stringValue = value.ToString();
            SetString(key, stringValue);
        }
    }

    public bool HasCollectedItem(string id)
    {
        bool collected;
        if (_itemsCollected.TryGetValue(id, out collected) && collected)
            return true;
        return false;
    }

    /// <summary>
    /// Collects an item by marking it in the dictionary. Only works for string IDs.
    /// </summary>
    /// <param name="name">The unique ID of this item type.</param>
    public void CollectItem(string name)
    {
        if (string.IsNullOrEmpty(name))
            return;
        _itemsCollected[name] = true;
    }
}
