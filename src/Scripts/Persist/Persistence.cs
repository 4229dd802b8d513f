/*
 * Saves and restores a tree of persisted objects through Stream's flat object arrays. Each
 * component takes an ID in Awake, registers in Start with the nearest Persistence ancestor or the
 * scene-level ScenePersistence, and on destroy leaves that tracking and records its ID as deleted
 * with its current parent. Serialize writes the parent path, the ISerializable components of the
 * object's own subtree, each tracked child recursively, and the deleted IDs. Deserialize reads
 * them back in the same order.
 */
using System;
using System.Collections.Generic;
using Melbetix.Unity.Debug;
using UnityEngine;


namespace Melbetix.Unity.Persist
{
public class Persistence : MonoBehaviour
{
	/// <summary>
	/// Factory used when a saved child is not found on load. The default GameObjectCreator.Create
	/// returns null for a missing resource, which CreatePersistenceObject logs and skips.
	/// </summary>
	public delegate GameObject GameObjectCreatorDel(string prefabName, Vector3 position, Quaternion rotation);
	public static GameObjectCreatorDel CreateObject = GameObjectCreator.Create;

	/// <summary>
	/// Key under which a parent tracks and saves this object. Two objects with the same name and
	/// the same position to two decimals get the same key.
	/// </summary>
	private String _persistenceID = String.Empty;
	/// <summary>
	/// Path from the parent (or from the hierarchy root, under the scene object) to this
	/// transform's parent. Serialize writes it first and Deserialize uses it to re-parent.
	/// </summary>
	private String _parentPath = String.Empty;
	/// <summary>
	/// Serialize compares its parent argument against this to detect a moved object.
	/// </summary>
	private Persistence _initialParent = null;
	private Dictionary<String, Persistence> _persistObjects = new Dictionary<String, Persistence>();
	private List<String> _destroyedPersistObjects = new List<String>();
	/// <summary>
	/// Slash-separated child path, empty for this transform, mapped to that transform's
	/// ISerializable components.
	/// </summary>
	private Dictionary<String, ISerializable[]> _childSerializableComponents = new Dictionary<String, ISerializable[]>();

	/// <summary>
	/// With the base empty prefab name, a saved child that is not already tracked at load time
	/// cannot be recreated.
	/// </summary>
	protected virtual String GetFromPrefab() { return string.Empty; }
	protected virtual void SetFromPrefab(String prefabName) { }

	void Awake()
	{
		GeneratePersistenceID();
	}

	void Start()
	{
		Initialize();
	}

	void OnDestroy()
	{
		Cleanup();
		RegisterAsDeletedWithParent();
	}

	void GeneratePersistenceID()
	{
		// An object named Crate at (1, 2.5, -3) gets the ID "Crate 1.00 2.50 -3.00". The position
		// is read only here, so later movement leaves the ID unchanged.
		_persistenceID = name + String.Format(" {0:0.00} {1:0.00} {2:0.00}", transform.position.x, transform.position.y, transform.position.z);
	}

	protected virtual void Initialize()
	{
		RegisterWithParent();
		GatherSerializationData(string.Empty, transform, _childSerializableComponents);
	}

	protected virtual void Cleanup()
	{
		UnregisterWithParent();
		ClearPersistenceObjects();
	}

	/// <summary>
	/// Under a real parent the path lists the ancestors between it and this object, so P/A/B/this
	/// gives "A/B/". Otherwise the path runs to the hierarchy root.
	/// </summary>
	protected String GetPathRelativeToParent(Persistence parent)
	{
		if (parent == null || parent == ScenePersistence.Instance)
		{
			return transform.GetParentPath();
		}

		return transform.GetPathToParent(parent.transform);
	}

	/// <summary>
	/// An empty path means the parent itself. Otherwise the path is searched under the parent and
	/// then with GameObject.Find, returning null if both fail.
	/// </summary>
	protected Transform GetTransformFromRelativePath(Persistence parent, String path)
	{
		if (string.IsNullOrEmpty(path))
		{
			return parent.transform;
		}
		Transform p = parent.transform.Find(path);
		if (p == null)
		{
			// let's see if it is a child of this scene.
			GameObject g = GameObject.Find(path);

			if (g != null)
				p = g.transform;
		}
		return p;
	}

	public Transform RecursivelyFindObject(String persistenceID)
	{
		foreach (KeyValuePair<String, Persistence> kv in _persistObjects)
		{
			// if we founded it directly!
			if (String.Compare(kv.Key, persistenceID, StringComparison.OrdinalIgnoreCase) == 0)
				return kv.Value.transform;

			// otherwise search the tracked persistence objects recursively
			Transform t = kv.Value.RecursivelyFindObject(persistenceID);
			if (t != null)
				return t;
		}

		return null;
	}

	/// <summary>
	/// GetComponentInParent starts at the parent transform, so this object's own component is
	/// skipped. The scene object itself gets null.
	/// </summary>
	protected virtual Persistence GetParentPersistence()
	{
		Persistence pers = null;
		if (transform.parent != null)
			pers = transform.parent.GetComponentInParent<Persistence>();

		// if we have no persistent object as our parent, let's fall back on the 
		// scene root persistence.
		if (pers == null && ScenePersistence.Instance != null && gameObject != ScenePersistence.Instance.gameObject)
			pers = ScenePersistence.Instance;

		return pers;
	}

	protected virtual void RegisterWithParent()
	{
		Persistence parent = GetParentPersistence();
		if (parent != null)
		{
			parent.TrackPersistenceObject(this);
		}

		_parentPath = GetPathRelativeToParent(parent);
		_initialParent = parent;
	}

	protected virtual void UnregisterWithParent()
	{
		Persistence parent = _initialParent;
		if (parent != null)
		{
			parent.UntrackPersistenceObject(this);
		}

		_initialParent = null;
	}

	protected void RegisterAsDeletedWithParent()
	{
		// Uses the current parent, not _initialParent, so the deletion is recorded with whichever
		// ancestor holds the object when it is destroyed.
		Persistence parent = GetParentPersistence();
		if (parent != null)
		{
			parent.TrackDeletedPersistenceObject(this);
		}
	}

	/// <summary>
	/// On a duplicate ID the first object stays tracked; the later one is neither tracked nor saved
	/// by this parent.
	/// </summary>
	public void TrackPersistenceObject(Persistence p)
	{
		if (!_persistObjects.ContainsKey(p._persistenceID))
		{
			_persistObjects.Add(p._persistenceID, p);
		}
	}

	public GameObject FindPersistenceObject(String persistenceID)
	{
		Persistence p = null;
		_persistObjects.TryGetValue(persistenceID, out p);
		return p == null ? null : p.gameObject;
	}

	public void UntrackPersistenceObject(Persistence p)
	{
		_persistObjects.Remove(p._persistenceID);
	}

	protected void ClearPersistenceObjects()
	{
		_persistObjects.Clear();
	}

	private void TrackDeletedPersistenceObject(Persistence p)
	{
		if (!_destroyedPersistObjects.Contains(p._persistenceID))
		{
			_destroyedPersistObjects.Add(p._persistenceID);
		}
	}

	/// <summary>
	/// Depth-first walk keyed by path (root "", then "A", then "A/B"). On a repeated path it logs
	/// an error and returns without visiting that transform's children.
	/// </summary>
	private void GatherSerializationData(String root, Transform xform, Dictionary<String, ISerializable[]> map)
	{
		ISerializable[] persist = xform.GetComponents<ISerializable>();
		if (persist.Length > 0)
		{
			if (map.ContainsKey(root))
			{
				DebugMelbetix.LogErrorFormat("Persistence TODO: fix me to support game objects with a similar path {0}. Perhaps obj (N) like Unity does", root);
				return;
			}
			
			map.Add(root, persist);
		}

		// transverse all child Transforms
		for (int i = 0; i < xform.childCount; ++i)
		{
			Transform child = xform.GetChild(i);
			String path = string.Empty;
			Persistence pers = child.GetComponent<Persistence>();
			if (pers != null)
			{
				// do not traverse hierarchies where a persisted game object is present
				// persisted game objects are treated as an independant tree exploration
				// all the way to the root
				continue;
			}

			if (root.Length > 0)
			{
				path = string.Format("{0}/{1}", root, child.name);
			}
			else
			{
				path = child.name;
			}

			GatherSerializationData(path, child, map);
		}
	}

	/// <summary>
	/// Order: parent path, group count, then per group its path and a nested array of component
	/// count, type names and data arrays; then each tracked child as a nested array; then the
	/// deleted IDs. Deserialize reads in exactly this order.
	/// </summary>
	public void Serialize(Persistence parent, Stream stream, bool removeParentPath = false)
	{
		#region detect a changed scene hierarchy
		bool hierarchyChanged = false;
		if (parent != _initialParent)
		{
			UnityEngine.Debug.LogError("Scene hierarchy changed for persisted object: " + this.name);
			hierarchyChanged = true;
		}
        #endregion

        if (removeParentPath)
        {
            stream.WriteNext(string.Empty);
        }
        else
        {
            if (hierarchyChanged)
            {
                _parentPath = GetPathRelativeToParent(parent);
            }

            stream.WriteNext(_parentPath);
        }

		if (hierarchyChanged)
		{
			// re-get ALL components
			_childSerializableComponents.Clear();
			GatherSerializationData(string.Empty, transform, _childSerializableComponents);
		}

		stream.WriteNext(_childSerializableComponents.Count);
		foreach (KeyValuePair<String, ISerializable[]> it in _childSerializableComponents)
		{
			// write child path
			stream.WriteNext(it.Key);

			Stream childArrStream = new Stream(true, null);
			{
				ISerializable[] serializableChildArr = it.Value;
				childArrStream.WriteNext(serializableChildArr.Length);
				for (int i = 0; i < serializableChildArr.Length; ++i)
				{
					Type tt = serializableChildArr[i].GetType();
					childArrStream.WriteNext(tt.Name);

					Stream subStream = new Stream(true, null);
					serializableChildArr[i].Serialize(subStream);
					childArrStream.WriteNext(subStream.ToArray());
				}
			}
			stream.WriteNext(childArrStream.ToArray());
		}

		// here we take a snapshot of the persisted objects
		List<Persistence> persistence = new List<Persistence>(_persistObjects.Values);
		stream.WriteNext(persistence.Count);
		for (int i = 0; i < persistence.Count; ++i)
		{
			Stream subStream = new Stream(true, null);
			SavePersistenceObject(this, persistence[i], subStream);
			stream.WriteNext(subStream.ToArray());
		}

		// write out Persistence objects that were destroyed on a per-scene basis
		stream.WriteNext(_destroyedPersistObjects.Count);
		for (int i = 0; i < _destroyedPersistObjects.Count; ++i)
		{
			stream.WriteNext(_destroyedPersistObjects[i]);
		}
	}
    
	/// <summary>
	/// Read back by CreatePersistenceObject: prefab name, ID, ten transform floats, activeSelf,
	/// then the child's own Serialize data in the same array.
	/// </summary>
	protected static void SavePersistenceObject(Persistence parent, Persistence p, Stream stream)
	{
		stream.WriteNext(p.GetFromPrefab());
		stream.WriteNext(p._persistenceID);
		p.transform.Serialize(stream);
		stream.WriteNext(p.gameObject.activeSelf);

		p.Serialize(parent, stream);
	}

	/// <summary>
	/// Reuses the child the parent already tracks under the saved ID, and otherwise instantiates
	/// the prefab at the origin. Leaves the stream at the child's own data.
	/// </summary>
	protected Persistence CreatePersistenceObject(Persistence parent, Stream stream)
	{
		if (parent == null)
		{
			return null;
		}

		// read prefab name so we can recreate it if we can't find it.
		String prefabName = (String)stream.ReadNext();
		String persistenceID = (String)stream.ReadNext();
		GameObject gameObj = parent.FindPersistenceObject(persistenceID);

		Persistence component = null;

		// if we can't find it, create it
		if (gameObj == null)
		{
			if (string.IsNullOrEmpty(prefabName))
			{
				DebugMelbetix.LogErrorFormat("Deserialize -- Failed to find persistent object {0} and has no prefab!", persistenceID);
				return null;
			}

			// recreate new object
			gameObj = CreateObject(prefabName, Vector3.zero, Quaternion.identity);
			if (gameObj == null)
			{
				DebugMelbetix.LogErrorFormat("Deserialize -- Failed to create {0}", prefabName);
				return null;
			}

			gameObj.name = prefabName;
		}

		// get persistence component
		component = gameObj.GetComponent<Persistence>();
		if (component == null)
		{
			component = gameObj.AddComponent<Persistence>();
		}

		component.SetFromPrefab(prefabName);
		// Replaces the ID Awake produced at the instantiation position, so that registration in
		// Start uses the saved ID.
		component._persistenceID = persistenceID;

		gameObj.transform.Deserialize(stream);// position, rotation, scale
		bool activeSelfOfGameObject = (Boolean)stream.ReadNext();
		gameObj.SetActive(activeSelfOfGameObject);// active self status

		return component;
	}

	public void Deserialize(Persistence parent, Stream stream)
	{
		_parentPath = (String)stream.ReadNext();

		if ((parent != null && parent != ScenePersistence.Instance) || _parentPath.Length > 0)
		{
			// path hierarchy, not for serialization
			Transform hierarchy = GetTransformFromRelativePath(parent, _parentPath);
			if (hierarchy == null)
			{
				DebugMelbetix.LogErrorFormat("PostDeserialize -- Failed to find the parent object {0} for name: {1} id: {2}.", _parentPath, GetFromPrefab(), _persistenceID);
				return;
			}

			// re-parent
			transform.parent = hierarchy;
			hierarchy.SendMessageUpwards("TransformAttached", transform, SendMessageOptions.DontRequireReceiver);
		}

		int localChildArrCount = (int)stream.ReadNext();
		for (int u = 0; u < localChildArrCount; ++u)
		{
			// read child path
			Transform localChild = transform;

			String childPath = (String)stream.ReadNext();
			if (childPath.Length > 0)
			{
				localChild = transform.Find(childPath);
			}

			object[] localChildArray = (object[])stream.ReadNext();
			// The data array is read before skipping so that the stream stays aligned with the
			// next group.
			if (localChild == null)
			{
				continue;
			}

			Stream childArrStream = new Stream(false, localChildArray);

			int compCount = (int)childArrStream.ReadNext();
			for (int i = 0; i < compCount; ++i)
			{
				String typeName = (String)childArrStream.ReadNext();
				object[] subData = (object[])childArrStream.ReadNext();

				// Components are matched by short type name. A failing component is logged and the
				// remaining ones still load.
				Component comp = localChild.GetComponent(typeName);
				if (comp == null)// component in prefab not found in instance, yikes
				{
					continue;
				}

				if (comp is ISerializable)
				{
					try
					{
						Stream subStream = new Stream(false, subData);
						((ISerializable)comp).Deserialize(subStream);
					}
					catch (Exception e)
					{
						DebugMelbetix.LogErrorFormat("Exception during serialization: {0}", e.Message);
					}
				}
			}
		}

		// do not move this before other lines in the function
		// it is used to ensure this is an array of serializable components
		// not a unique Persistence object.
        int persistCount = (Int32)stream.ReadNext();
        for (int i = 0; i < persistCount; ++i)
        {
            object[] objData = (object[])stream.ReadNext();

            Stream subStream = new Stream(false, objData);
            // The child's Deserialize continues from where CreatePersistenceObject stopped reading
            // the same subStream.
            Persistence comp = CreatePersistenceObject(this, subStream);

            if (comp != null)
            {
                comp.Deserialize(this, subStream);
            }
        }

		// destroy any persistence objects that were destroyed in the game or scene
		int destroyCount = (Int32)stream.ReadNext();
		for (int i = 0; i < destroyCount; ++i)
		{
			string persistenceID = (String)stream.ReadNext();
			GameObject gameObj = FindPersistenceObject(persistenceID);
			if (gameObj != null)
			{
				Destroy(gameObj);
			}
		}
	}
}
}
