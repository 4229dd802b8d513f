/*
 * Groups root scene objects into named layers so that a whole group can be shown, hidden,
 * destroyed or kept across scene loads. CreateTracker fills the base layer with every qualifying
 * object present at that moment. Later TrackObjects calls add only objects not yet in any layer,
 * so each object belongs to at most one layer. Two dictionaries are kept in step: one maps
 * instance ID to layer name, and the other maps layer name, ignoring case, to that layer's objects
 * by ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ObjectTracker : MonoBehaviour
{
	private string									_baseLayerName;
	private Dictionary<int, string>					_layersByObjectID = new Dictionary<int, string>();
	private Dictionary<string, Dictionary<int, GameObject>>	_layersWithObjectsByID = new Dictionary<string, Dictionary<int, GameObject>>(StringComparer.OrdinalIgnoreCase);

	public string BaseLayerName
	{
		get { return _baseLayerName; }
	}

	private void TrackObject(string layer, GameObject go)
	{
		Dictionary<int, GameObject> objectsWithID;

		if (!_layersWithObjectsByID.TryGetValue(layer, out objectsWithID))
		{
			objectsWithID = new Dictionary<int, GameObject>();
			_layersWithObjectsByID[layer] = objectsWithID;
		}

		var id = go.GetInstanceID();
		_layersByObjectID[id]			= layer;
		objectsWithID[id] = go;
	}

	public void TrackObjects(string layer)
	{
		var objects = FindObjectsOfType<GameObject>();
		foreach (var t in objects)
		{
			var id = t.GetInstanceID();
			if (!FilterObject(t))
				continue;

			// Skipping IDs that are already tracked means a new layer only captures objects that
			// appeared since the earlier calls.
			if (_layersByObjectID.ContainsKey(id))
				continue;

			TrackObject(layer, t);
		}
	}

	public IEnumerable<GameObject> AllObjectsInLayer(string layerName)
	{
		Dictionary<int, GameObject> dic;
		if (_layersWithObjectsByID.TryGetValue(layerName, out dic))
			foreach(var kvp in dic)
				yield return kvp.Value;
	}

	private bool FilterObject(GameObject go)
	{
		if (go == null) return false;
		if (go.transform.parent != null) return false;
		if (!go.activeInHierarchy) return false;
		var dontTrackObject = go.GetComponent<DoNotTrackMe>();
		if (dontTrackObject != null && dontTrackObject.enabled)
			return false;

		// Root objects whose names start with an underscore are skipped, including the tracker's
		// own _ObjectTracker_ object, unless the name contains _CombinedMeshGroups.
		if (go.name.StartsWith("_") && !go.name.Contains("_CombinedMeshGroups"))
			return false;

		return true;
	}

	public bool HasTrackedObject(GameObject go)
	{
		return go != null && _layersByObjectID.ContainsKey(go.GetInstanceID());
	}

	public void DisableOtherLayers()
	{
		foreach (var layer in _layersWithObjectsByID)
		{
			// This == comparison is case-sensitive, unlike the dictionary's keys, so a base layer
			// stored with different casing would be disabled too.
			if (layer.Key == BaseLayerName) continue;
			
			foreach (var go in layer.Value)
			{
				if (go.Value != null)
					go.Value.SetActive(false);
			}
		}
	}

	public bool DoesLayerExists(string layerName)
	{
		return _layersWithObjectsByID.ContainsKey(layerName);
	}

	public void SetLayerActive(string layerName, bool state = true)
	{
		Dictionary<int, GameObject> dic;
		if (_layersWithObjectsByID.TryGetValue(layerName, out dic))
		{
			foreach (var go in dic)
			{
				if (go.Value != null)
					go.Value.SetActive(state);
			}
		}
	}

	public void DestroyLayer(string layerName)
	{
		Dictionary<int, GameObject> dic;
		if (_layersWithObjectsByID.TryGetValue(layerName, out dic))
		{
			foreach (var go in dic)
			{
				if (go.Value != null)
				{
					// Only the ID map is updated here. The layer's own dictionary keeps its
					// entries, so DoesLayerExists still returns true, and the destroyed objects
					// compare equal to null and are skipped by later loops.
					_layersByObjectID.Remove(go.Value.GetInstanceID());
					GameObject.Destroy(go.Value);
				}
			}
		}
	}

	public void DoNotDestroyLayerOnLoad(string layerName)
	{
		Dictionary<int, GameObject> dic;
		if (_layersWithObjectsByID.TryGetValue(layerName, out dic))
		{
			foreach (var go in dic)
			{
				if (go.Value != null)
				{
					GameObject.DontDestroyOnLoad(go.Value);
				}
			}
		}
	}

	public static ObjectTracker CreateTracker(string objectLayerName)
	{
		var go		= new GameObject("_ObjectTracker_" + objectLayerName);
		var tracker = go.AddComponent<ObjectTracker>();
		tracker._baseLayerName = objectLayerName;
		// Captures every qualifying root object present now into the base layer, which
		// DisableOtherLayers leaves active.
		tracker.TrackObjects(objectLayerName);
		return tracker;
	}
}
