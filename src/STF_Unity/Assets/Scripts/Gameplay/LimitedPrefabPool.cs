/*
 * Keeps a bounded set of instances for each prefab, reusing inactive ones and taking over the
 * oldest when the limit is reached. A static dictionary keyed by the prefab's instance ID holds
 * one pool per prefab, and GetPool and GetPooledObject look it up or create it. Building a pool
 * for a prefab that already has one deletes the old pool and destroys its objects. Each object
 * handed out moves to the end of the list, so the front holds the ones handed out longest ago.
 */
using System.Collections.Generic;
using UnityEngine;
using Melbetix.Unity.Debug;

public class LimitedPrefabPool
{
    public const int DefaultMaximumPoolSize = 20;

    public int PoolID { get; private set; }
    public GameObject Prefab { get; private set; }
    public int MaximumPoolSize { get; private set; }

    /// <summary>
    /// Shared by all pools. Entries leave only through DeletePool, ClearAllPools or replacement in
    /// the constructor.
    /// </summary>
    private static Dictionary<int, LimitedPrefabPool> _limitedPools = new Dictionary<int, LimitedPrefabPool>();

    /// <summary>
    /// With a null prefab, PoolID stays 0 and the pool is not registered.
    /// </summary>
    public LimitedPrefabPool(GameObject prefab, int poolSize = DefaultMaximumPoolSize)
    {
        MaximumPoolSize = poolSize;
        Prefab = prefab;
        if (Prefab != null)
        {
            PoolID = Prefab.GetInstanceID();
            LimitedPrefabPool lpp;
            _limitedPools.TryGetValue(PoolID, out lpp);
            if (lpp != null)
            {
                lpp.DeletePool(true);
            }

            _limitedPools[PoolID] = this;
        }
    }
    

    /// <summary>
    /// Only forgets the pools; their objects are not destroyed.
    /// </summary>
    public static void ClearAllPools()
    {
        _limitedPools.Clear();
    }
    
    public static LimitedPrefabPool GetPool(GameObject prefab, int poolSize = DefaultMaximumPoolSize)
    {
        if (prefab != null)
        {
            LimitedPrefabPool lpp;
            _limitedPools.TryGetValue(prefab.GetInstanceID(), out lpp);

            // Unity's null comparison is true for a destroyed prefab, so a stale pool is dropped
            // and rebuilt.
            if (lpp != null && lpp.Prefab == null)
            {
                //Prefab must have been destroyed.
                lpp.DeletePool(true);
                lpp = null;
            }

            if (lpp == null)
            {
                lpp = new LimitedPrefabPool(prefab, poolSize);
            }
            return lpp;
        }

        return null;
    }

    public static GameObject GetPooledObject(GameObject prefab, Vector3 position, Quaternion rotation, bool enableObject = true, int poolSize = DefaultMaximumPoolSize)
    {
        LimitedPrefabPool pool = GetPool(prefab, poolSize);
        if (pool != null)
        {
            return pool.GetObject(position, rotation, enableObject);
        }
        
        return null;
    }

    /// <summary>
    /// Passing false unregisters the pool but leaves its instances in the scene.
    /// </summary>
    public void DeletePool(bool destroyObjects = true)
    {
        _limitedPools.Remove(PoolID);

        if (destroyObjects)
        {
            foreach(GameObject go in _pool)
            {
                if (go != null)
                {
                    GameObject.Destroy(go);
                }
            }
        }
    }

    private LinkedList<GameObject> _pool = new LinkedList<GameObject>();
    
    /// <summary>
    /// Drops entries whose objects were destroyed elsewhere. It saves the next node before
    /// removing, because removal unlinks the current one.
    /// </summary>
    public void ProcessPool()
    {
        if (_pool.Count > 0)
        {
            var item = _pool.First;
            LinkedListNode<GameObject> nextItem;
            while (item != null)
            {
                nextItem = item.Next;
                if (item.Value == null)
                {
                    _pool.Remove(item);
                }

                item = nextItem;
            }
        }
    }

    /// <summary>
    /// Pre-instantiates inactive objects at the origin until the pool holds MaximumPoolSize. For
    /// example, with 5 live entries and a limit of 20, 15 are created.
    /// </summary>
    public void Fill()
    {
        ProcessPool();

        if (_pool.Count < MaximumPoolSize)
        {
            for (int i = _pool.Count; i < MaximumPoolSize; ++i)
            {
                GameObject go = GameObject.Instantiate(Prefab, Vector3.zero, Quaternion.identity);
                if (go != null)
                {
                    go.gameObject.SetActive(false);
                    _pool.AddLast(go);
                }
                else
                {
                    DebugMelbetix.LogError("Failed to instantiate our prefab!");
                    break;
                }
            }
        }
    }

    public GameObject GetObject(Vector3 position, Quaternion rotation, bool enableObject = true)
    {
        ProcessPool();

        GameObject result = null;
        if (_pool.Count > 0)
        {
            // Takes the first inactive object, the one handed out longest ago, and moves it to the
            // end.
            for (var item = _pool.First; item != null; item = item.Next)
            {
                if (item.Value.activeSelf == false)
                {
                    result = item.Value;
                    _pool.Remove(item);
                    _pool.AddLast(result);
                    break;
                }
            }
        }

        if (result == null)
        { 
            if (_pool.Count < MaximumPoolSize)
            {
                if (Prefab != null)
                {
                    result = GameObject.Instantiate(Prefab, position, rotation);
                    if (result != null)
                    {
                        _pool.AddLast(result);
                    }
                }
            }
            else
            {
                // Every object is active and the limit is reached, so the oldest object is taken
                // over even though it is still in use.
                result = _pool.First.Value;
                _pool.RemoveFirst();
                _pool.AddLast(result);
            }
        }

        if (result != null)
        {
            if (enableObject)
            {
                // Deactivating first means a reused active object gets OnDisable and OnEnable
                // again, so it restarts like a fresh one.
                if (result.activeSelf)
                {
                    result.SetActive(false);
                }
                result.SetActive(true);
            }

            // Clears leftover motion from a previous use before the object is placed.
            if (result.GetComponent<Rigidbody>() != null)
            {
                result.GetComponent<Rigidbody>().velocity = Vector3.zero;
                result.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
            }

            result.transform.position = position;
            result.transform.rotation = rotation;
        }

        return result;
    }
}
