/*
 * Keeps named groups of MappedTransform components in one scene-wide instance, created on a new
 * GameObject if none exists. Group names are compared without regard to case. AddTransform creates
 * a group's list on first use and skips duplicates. Lookups, removal and counting never create the
 * instance or a list, and return null or 0 when either is absent. FindNearest searches one group
 * for the entry whose distance best matches a target distance.
 */
using UnityEngine;
using System.Collections.Generic;

using Melbetix.Unity.Debug;

public class MappedTransformDictionary : MonoBehaviour
{
    static MappedTransformDictionary _instance;
    Dictionary<string, List<MappedTransform>> TransformLists = new Dictionary<string, List<MappedTransform>>(System.StringComparer.OrdinalIgnoreCase);

    public static bool HasInstance
    {
        get
        {
            return (_instance != null);
        }
    }

    /// <summary>
    /// A second instance logs an error but still replaces the first as the one used.
    /// </summary>
    void Awake()
    {
        if (_instance != null)
        {
            DebugMelbetix.LogError("MappedTransformDictionary already has an instance!");
        }
        _instance = this;
    }

    static void EnsureInstance()
    {
        if (_instance == null)
        {
            GameObject holder = new GameObject("_MappedTransformHolder");
            _instance = holder.AddComponent<MappedTransformDictionary>();
        }
    }

    public static List<MappedTransform> GetList(string groupName)
    {
        EnsureInstance();
        return _instance.GetListInternal(groupName);
    }

    public static List<MappedTransform> GetExistingList(string groupName)
    {
        if (_instance != null)
        {
            return _instance.GetExistingListInternal(groupName);
        }
        return null;
    }

    private List<MappedTransform> GetExistingListInternal(string groupName)
    {
        List<MappedTransform> list;
        TransformLists.TryGetValue(groupName, out list);
        return list;
    }

    private List<MappedTransform> GetListInternal(string groupName)
    {
        List<MappedTransform> list;
        if (!TransformLists.TryGetValue(groupName, out list))
        {
            list = new List<MappedTransform>();
            TransformLists.Add(groupName, list);
        }
        return list;
    }


    /// <summary>
    /// Entries with no group name are ignored, both here and in RemoveTransform.
    /// </summary>
    public static void AddTransform(MappedTransform mappedTransform)
    {
        if (mappedTransform == null || string.IsNullOrEmpty(mappedTransform.GroupName))
        {
            return;
        }
        List<MappedTransform> list = GetList(mappedTransform.GroupName);
        if (!list.Contains(mappedTransform))
        {
            list.Add(mappedTransform);
        }
    }

    public static void RemoveTransform(MappedTransform mappedTransform)
    {
        if (mappedTransform == null || string.IsNullOrEmpty(mappedTransform.GroupName))
        {
            return;
        }
        List<MappedTransform> list = GetExistingList(mappedTransform.GroupName);
        if (list != null)
        {
            list.Remove(mappedTransform);
        }
    }

    public static int GetListCount(string groupName)
    {
        List<MappedTransform> existingList = GetExistingList(groupName);
        if (existingList != null)
        {
            return existingList.Count;
        }
        return 0;
    }

    public static MappedTransform FindNearest(string groupName, Vector3 position, float targetDistance = 0)
    {
        MappedTransform result = null;
        float distance = 0;

        var theList = GetExistingList(groupName);
        if (theList != null)
        {
            for (int i = 0; i < theList.Count; i++)
            {
                MappedTransform mappedTransform = theList[i];

                if (mappedTransform != null)
                {
                    // Scores each entry by |target² − distance²| in squared units, so the default
                    // target of 0 finds the nearest entry. With a target of 5, entries at 3 and 6
                    // score |25−9| = 16 and |25−36| = 11, so the one at 6 wins.
                    float testDistance = Mathf.Abs(targetDistance * targetDistance - (mappedTransform.transform.position - position).sqrMagnitude);
                    
                    // The first non-null entry becomes the initial best, and null entries are
                    // skipped. Null is returned for a missing or empty group.
                    if (result == null || testDistance < distance)
                    {
                        result = mappedTransform;
                        distance = testDistance;
                    }
                }
            }
        }
        return result;
    }
}
