/*
 * Holds one profile's progress: a record for each level name, a flag for each collected item id,
 * the active level name and a previous key total. The two dictionaries are marked for
 * serialization under the names Levels and ItemsCollected. GetOrCreateLevelInfo creates level
 * records on demand. The key and present totals combine these records with the level list and
 * level metadata from the world-map manager found in the TypeRegistry, so maximum counts come from
 * the map and not from the save.
 */
using System;
using System.Collections.Generic;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Config;

// A save profile: the progress record of every level, the items collected over the whole profile, and the key total last shown.
public class SaveFile : JSONPersistenceRecord
{
    public int PreviousKeyTotal;

    public string ActiveLevel;

    [SerializeWithName("Levels")]
    private Dictionary<string, LevelProgressionRecord> _levels =
        new Dictionary<string, LevelProgressionRecord>(StringComparer.OrdinalIgnoreCase);

    [SerializeWithName("ItemsCollected")]
    private Dictionary<string, bool> _itemsCollected =
        new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

    public LevelProgressionRecord GetOrCreateLevelInfo(string levelName)
    {
        // A null or empty name gets no record, and the caller receives null.
        if (string.IsNullOrEmpty(levelName))
        {
            return null;
        }
        // The save's keys come back lower-cased (the JSON reader lower-cases every key), so levels are kept by lower-case name.
        levelName = levelName.ToLowerInvariant();
        LevelProgressionRecord record;
        // A stored null record is replaced, so any non-empty name gets a record.
        if (!_levels.TryGetValue(levelName, out record) || record == null)
        {
            record = new LevelProgressionRecord();
            _levels[levelName] = record;
        }
        return record;
    }

    public LevelProgressionRecord LoadActiveLevel(string levelName)
    {
        // ActiveLevel is set even when levelName is empty, though no record is returned then.
        ActiveLevel = levelName;
        return GetOrCreateLevelInfo(levelName);
    }

    public bool HasCollectedItem(string id)
    {
        bool collected;
        // An id stored as false counts as not collected.
        return !string.IsNullOrEmpty(id) && _itemsCollected.TryGetValue(id, out collected) && collected;
    }

    public void CollectItem(string id)
    {
        if (!string.IsNullOrEmpty(id))
        {
            // Only ever sets true; nothing in this class clears an item.
            _itemsCollected[id] = true;
        }
    }

    // Keys are the "key_N" items collected in each level; unless asked for, levels not yet completed do not count.
    public int CalculateTotalKeys(bool includeIncompleteLevels = true)
    {
        // Only levels that have a record in this save are counted. For example, a completed level
        // with 2 keys and an unfinished one with 1 give 3 by default, or 2 when false is passed.
        int total = 0;
        foreach (var level in _levels.Values)
        {
            if (level != null && (includeIncompleteLevels || level.LevelComplete))
            {
                total += UISetObjectCountToKeyCount.CalculateKeyCount(level);
            }
        }
        return total;
    }

    public int CalculateMaximumKeys()
    {
        int total = 0;
        // Sums over the map's level list rather than the save's records, so levels never played
        // still count toward the maximum.
        ForEachLevel(scene => total += UISetObjectCountToKeyCount.CalculateMaximumKeyCount(scene));
        return total;
    }

    public int CalculateTotalPresents()
    {
        int total = 0;
        // Present ids are checked against the item flags of the whole profile, so an id listed
        // under two levels is counted twice.
        ForEachPresent(id => { if (HasCollectedItem(id)) total++; });
        return total;
    }

    public int CalculateMaximumPresents()
    {
        int total = 0;
        ForEachPresent(id => total++);
        return total;
    }

    private static void ForEachLevel(Action<string> action)
    {
        IWorldMapManager worldMap = TypeRegistry.Resolve<IWorldMapManager>();
        // With no world-map manager registered, the loop runs zero times and every total that uses
        // it is 0.
        int count = worldMap != null ? worldMap.GetLevelCount() : 0;
        for (int i = 0; i < count; i++)
        {
            LevelInfo info = worldMap.GetLevelInfoAt(i);
            // Entries without a scene name are skipped.
            if (info != null && !string.IsNullOrEmpty(info.Scene))
            {
                action(info.Scene);
            }
        }
    }

    private static void ForEachPresent(Action<string> action)
    {
        // When this resolves to null, ForEachLevel has already found no manager and never calls
        // the lambda, so the lambda never uses a null manager.
        IWorldMapManager worldMap = TypeRegistry.Resolve<IWorldMapManager>();
        ForEachLevel(scene =>
        {
            LevelMeta meta = worldMap.LoadLevelMetaData(scene);
            // A level without metadata adds no presents.
            if (meta != null)
            {
                meta.Presents.ForEach(action);
            }
        });
    }
}
