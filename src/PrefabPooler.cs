/*
 * Keeps a stack of inactive instances for each registered prefab, all parented under one pooler
 * object that survives scene loads. RegisterPrefab fills a pool through the create callback, or
 * Instantiate when there is none. GetPooledPrefab pops an instance and grows the pool when it is
 * empty. ReturnPooledPrefab runs the return callback and pushes the instance back. CleanUpPools
 * destroys the idle instances and forgets the registrations. A prefab that is not registered is
 * instantiated and destroyed directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Keeps pools of instances per prefab: registered with create/return callbacks, handed out active, taken back inactive.
public class PrefabPooler : MonoBehaviour
{
    private class Pool
    {
        public Func<GameObject, GameObject> Create;
        public Action<GameObject> OnReturn;
        /// <summary>
        /// At least 1, because RegisterPrefab clamps it, so an empty pool gains an instance before
        /// the pop.
        /// </summary>
        public int GrowBy;
        public readonly Stack<GameObject> Free = new Stack<GameObject>();
    }

    /// <summary>
    /// Assigned only by the Instance getter, which creates the object on first use and marks it to
    /// survive scene loads.
    /// </summary>
    private static PrefabPooler _instance;
    private readonly Dictionary<GameObject, Pool> _pools = new Dictionary<GameObject, Pool>();

    public static PrefabPooler Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject("PrefabPooler").AddComponent<PrefabPooler>();
                DontDestroyOnLoad(_instance.gameObject);
            }
            return _instance;
        }
    }

    public void RegisterPrefab(GameObject prefab, Func<GameObject, GameObject> create, Action<GameObject> onReturn, int initialCount, int growBy)
    {
        // A prefab that is already registered keeps its first callbacks and counts, and the later
        // call is ignored.
        if (prefab == null || _pools.ContainsKey(prefab))
            return;
        var pool = new Pool { Create = create, OnReturn = onReturn, GrowBy = Mathf.Max(1, growBy) };
        _pools[prefab] = pool;
        // An initialCount of zero or less creates nothing; the pool then grows by GrowBy on its
        // first request.
        Grow(prefab, pool, initialCount);
    }

    public GameObject GetPooledPrefab(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        Pool pool;
        if (!_pools.TryGetValue(prefab, out pool))
            return Instantiate(prefab, position, rotation);
        // Drops instances destroyed while idle (Unity's == null is true for destroyed objects), so
        // the pop below never returns one.
        while (pool.Free.Count > 0 && pool.Free.Peek() == null)
            pool.Free.Pop();
        if (pool.Free.Count == 0)
            Grow(prefab, pool, pool.GrowBy);
        var go = pool.Free.Pop();
        // Detaches the instance from the persistent pooler, so it sits at the scene root.
        go.transform.SetParent(null, false);
        go.transform.position = position;
        go.transform.rotation = rotation;
        go.SetActive(true);
        return go;
    }

    public void ReturnPooledPrefab(GameObject prefab, GameObject instance)
    {
        Pool pool;
        if (instance == null)
            return;
        if (prefab == null || !_pools.TryGetValue(prefab, out pool))
        {
            // The instance did not come from a live pool, for example after CleanUpPools, so it is
            // destroyed rather than kept.
            Destroy(instance);
            return;
        }
        // The callback sees the instance still active and where it was left, before it is hidden
        // and moved under the pooler.
        if (pool.OnReturn != null)
            pool.OnReturn(instance);
        instance.SetActive(false);
        instance.transform.SetParent(transform, false);
        pool.Free.Push(instance);
    }

    // Before a level change: the pools were registered by the level being left, so their idle instances are
    // destroyed and the registrations dropped (instances handed out go with their scene).
    public void CleanUpPools()
    {
        foreach (var pool in _pools.Values)
        {
            while (pool.Free.Count > 0)
            {
                var go = pool.Free.Pop();
                if (go != null)
                    Destroy(go);
            }
        }
        // After this, requests for these prefabs instantiate fresh objects, and returns destroy
        // them, until each prefab is registered again.
        _pools.Clear();
    }

    private void Grow(GameObject prefab, Pool pool, int count)
    {
        for (int i = 0; i < count; i++)
        {
            // Grow deactivates and reparents whatever the callback returns, so the callback must
            // return a new instance and not null.
            var go = pool.Create != null ? pool.Create(prefab) : Instantiate(prefab);
            go.SetActive(false);
            go.transform.SetParent(transform, false);
            pool.Free.Push(go);
        }
    }
}
