/*
 * Keeps a list of Unity objects added through Track, and BringOutTheDead drops entries whose
 * objects have been destroyed.
 */
using System.Collections.Generic;
using UnityEngine;


public class TypedObjectTracker<T> where T : Object
{
    List<T> _objects = new List<T>();

    public List<T> Objects
    {
        get
        {
            return _objects;
        }
    }

    public void BringOutTheDead()
    {
        // Unity's overloaded == makes destroyed objects equal null, so this also removes destroyed
        // but still-referenced entries.
        _objects.RemoveAll(o => o == null);
    }

    public void Track(T obj)
    {
        _objects.Add(obj);
    }
}
