/*
 * Keeps a scene-wide map from PrefabType to prefab, filled from a serialized list of mappings and
 * reached through a lazily created singleton. Awake registers the instance and copies the list
 * into the dictionary, and GetPrefab makes that copy itself if it has not happened yet. SetPrefab
 * updates both the dictionary and the list. CreateObject instantiates the mapped prefab, or
 * returns null when the type has no prefab.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Melbetix.Unity;

public class PrefabManager : MonoBehaviour
{

    public const string BundleName = "PlayerEffects";

    public enum PrefabType
    {
        None,
        CollectableStar,
        PhysicalCollectableStar,
        CollectableHealth,
        CoinCountFlyoff
    }

    /// <summary>
    /// Serialized pair of a type and a prefab; the type is stored both as an enum value and as its
    /// name, and the name wins whenever it parses to something other than None.
    /// </summary>
    [Serializable]
    public class PrefabMapping
    {
        [SerializeField]
        private PrefabType _type;

        [SerializeField]
        private string _typeName;

        private bool _typeValidated;

        [SerializeField]
        private GameObject _prefab;

        public PrefabMapping()
        {
            _type = PrefabType.None;
            _typeName = null;
            _prefab = null;
        }

        public PrefabMapping(PrefabType type, GameObject prefab)
        {
            _type = type;
            _typeName = type.ToString();
            _prefab = prefab;
        }

        public PrefabType Type
        {
            get
            {
                ValidateType();
                return this._type;
            }
        }

        public GameObject Prefab
        {
            get
            {
                return this._prefab;
            }
        }

        /// <summary>
        /// Runs once per mapping, because the flag is set first. A null or unknown _typeName makes
        /// Enum.Parse throw, and the catch keeps the stored _type. The default constructor's
        /// mapping therefore stays None.
        /// </summary>
        private void ValidateType()
        {
            if(_typeValidated == false)
            {
                _typeValidated = true;

                try
                {
                    PrefabType newType = (PrefabType)Enum.Parse(typeof(PrefabType), _typeName);

                    if(newType != PrefabType.None)
                    {
                        _type = newType;
                    }
                }
                catch(Exception)
                {
                    // No changes
                }
            }
        }
    }

    private static PrefabManager _instance;

    [SerializeField]
    private List<PrefabMapping> _prefabMappingList = new List<PrefabMapping>();

    private Dictionary<PrefabType, GameObject> _prefabsByType = new Dictionary<PrefabType, GameObject>();

    public static PrefabManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // AddComponent runs Awake on the new object, which also assigns _instance; this
                // instance starts with an empty mapping list.
                _instance = new GameObject("_PrefabManager").AddComponent<PrefabManager>();
            }

            return _instance;
        }
    }

    public IEnumerable<PrefabMapping> PrefabMappings { get { return this._prefabMappingList; } }

    public bool HasLoadedPrefabList { get; private set; }

    public void SetPrefab(PrefabType type, GameObject prefab)
    {
        _prefabsByType[type] = prefab;

        // Removing every earlier mapping of this type leaves one list entry per type, so a later
        // ReloadPrefabList restores this prefab and not an older one.
        _prefabMappingList.RemoveAll((m) => { return m.Type == type; });
        _prefabMappingList.Add(new PrefabMapping(type, prefab));
    }

    void Awake()
    {
        _instance = this;

        ReloadPrefabList();
    }

    public void ReloadPrefabList()
    {
        // Later mappings of the same type overwrite earlier ones, and dictionary keys absent from
        // the list keep their values.
        HasLoadedPrefabList = true;

        foreach (var mapping in _prefabMappingList)
        {
            _prefabsByType[mapping.Type] = mapping.Prefab;
        }
    }

    public GameObject GetPrefab(PrefabType ObjectType)
    {
        if (HasLoadedPrefabList == false)
        {
            ReloadPrefabList();
        }

        GameObject value;

        // An unmapped type leaves value null, which CreateObject treats as nothing to spawn.
        _prefabsByType.TryGetValue(ObjectType, out value);

        return value;
    }

    public GameObject CreateObject(PrefabType prefabType, Vector3 position, Quaternion rotation)
    {
        GameObject prefab = GetPrefab(prefabType);

        if (prefab != null)
        {
            return Instantiate(prefab, position, rotation);
        }

        return null;
    }

    public GameObject CreateObject(PrefabType prefabType, Vector3 position = default(Vector3))
    {
        return CreateObject(prefabType, position, Quaternion.identity);
    }
}
