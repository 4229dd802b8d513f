/*
 * Static scene helpers. UpdateIgnoreList records the root objects present now, so a later
 * PackageAllRootObjects moves only newer roots whose names don't start with an underscore under
 * one new parent. The class also walks hierarchies, sets layers recursively, and wraps scene-name
 * and build-index lookups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class SceneUtility
{
    /// <summary>
    /// Holds instance IDs, which persist across calls until UpdateIgnoreList clears them.
    /// </summary>
    public static HashSet<int> _ignoreList = new HashSet<int>();

    public static void UpdateIgnoreList()
    {
        _ignoreList.Clear();
        
        var list = GameObject.FindObjectsOfType<GameObject>();
        foreach (var go in list)
        {
            if (CanAdd(go))
                _ignoreList.Add(go.GetInstanceID());
        }
    }
    
    public static GameObject PackageAllRootObjects(string name)
    {
        var list = GameObject.FindObjectsOfType<GameObject>();
        var newGo = new GameObject();
        newGo.name = name;
        // The new parent is a root, so adding its ID keeps later calls from packaging this group
        // into another group.
        _ignoreList.Add(newGo.GetInstanceID());
        int added = 0;
        for (int i = 0,count=list.Length;i<count;++i)
        {
            var go = list[i];
            if (!CanAdd(go))
                continue;
            ++added;
            go.transform.parent = newGo.transform;
        }
        // When nothing was moved, the empty parent is removed from the list again, destroyed, and
        // null is returned.
        if (added == 0)
        {
            _ignoreList.Remove(newGo.GetInstanceID());
            GameObject.Destroy(newGo);
            newGo = null;
        }

        return newGo;
    }

    private static bool CanAdd(GameObject go)
    {
         // Rejects child objects, unnamed objects, names starting with '_', and any ID already
         // ignored.
         return (go.transform.parent == null && go.name.Length > 0 && go.name[0] != '_' && !_ignoreList.Contains(go.GetInstanceID()));
    }
    public static GameObject[] GetAllObjectsIn(GameObject root)
    {
        if (root == null)
            return new GameObject[]
            {
                
            };
        var list = new List<GameObject>();
        list.Add(root);

        // The list grows while it is read, giving a breadth-first walk: the root, then its
        // children, then grandchildren.
        for (int i = 0; i < list.Count; ++i)
        {
           var go  = list[i];
           var tTrans = go.transform;
           for (int p = 0; p < tTrans.childCount; ++p)
           {
               var child = tTrans.GetChild(p);
               if (child.gameObject != null)
               {
                   list.Add(child.gameObject);
               }
           }
        }
        return list.ToArray();
    }

    public static void SetLayer(GameObject obj, string layer, bool recursive)
    {
        // An unknown layer name gives -1, so the object is left unchanged.
        int layerID = LayerMask.NameToLayer(layer);
        if (layerID < 0)
            return;
        SetLayer(obj, layerID, recursive);

    }

    public static void SetLayer(GameObject obj, int layerID, bool recursive)
    {
        obj.layer = layerID;
        if (recursive)
        {
            for (int i = 0; i < obj.transform.childCount; ++i)
            {
                var child = obj.transform.GetChild(i).gameObject;
                SetLayer(child, layerID, true);
            }
        }
    }

    public static string GetSceneName()
    {
        return GetSceneName(Melbetix.SuperLucky.Global.GameScenesInterface.loadedLevelName);
    }

    public static string GetSceneName(string name)
    {
        // For example, "Level1.built" becomes "Level1". Every occurrence is removed, not only a
        // suffix.
        return name.Replace(".built", string.Empty);
    }

    public static bool IsBuiltScene()
    {
        return Melbetix.SuperLucky.Global.GameScenesInterface.loadedLevelName.Contains(".built");
    }

    //Facade methods to replace old calls that used Application.
    public static int GetBuildIndexByScenePath(string searchScenePath)
    {
        return UnityEngine.SceneManagement.SceneUtility.GetBuildIndexByScenePath(searchScenePath);
    }

    public static string GetScenePathByBuildIndex(int buildIndex)
    {
        return UnityEngine.SceneManagement.SceneUtility.GetScenePathByBuildIndex(buildIndex);
    }
}
