/*
 * Reuses instantiated copies of one prefab across repeated passes. Each pass starts with Begin,
 * which rewinds a cursor into the list of created objects. GrabObject then hands out and
 * reactivates those objects in order, and creates new ones only when the list runs out. End
 * deactivates every object left unclaimed in that pass.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrackedPrefabPool
{
    private GameObject _prefab;
    private int _topIndex;
    private List<GameObject> _activeObjects = new List<GameObject>();

	public TrackedPrefabPool(GameObject prefab)
	{
        _prefab = prefab;
	}

    public GameObject Prefab
    {
        get { return _prefab; }
    }

    public void Begin()
    {
        _topIndex = 0;
    }

    public GameObject GrabObject()
    {
        if (_topIndex < _activeObjects.Count)
        {
            var go = _activeObjects[_topIndex];
            if (go != null)
            {
                _topIndex++;
                go.SetActive(true);
                return go;
            }
            // A destroyed entry is removed without moving the cursor, so the recursive call tries
            // the element that has slid into the same slot.
            _activeObjects.RemoveAt(_topIndex);
            return GrabObject();
        }


        if (Prefab == null)
        {
            return null;
        }
        _topIndex++;

        var newGO = GameObject.Instantiate(Prefab, Vector3.zero, Quaternion.identity);
        _activeObjects.Add(newGO);

        return newGO;
    }

    public void End()
    {
        for (int i = _topIndex; i < _activeObjects.Count; ++i)
        {
            var go = _activeObjects[i];
            if (go != null)
            {
                go.SetActive(false);
            }
        }
    }
}
