/*
 * Spawns _itemPrefab at spawn points and respawns one after DispenseDelay whenever the held item
 * is gone or has been moved to another parent. Start builds one SpawnPoint record per listed
 * transform, falling back to this object when none remain, and Update checks every record each
 * frame. The first listed spawn point is never filled; while Active is false, the other records
 * instead have their item destroyed. All records share one _nextDispense timer.
 */
using System.Collections.Generic;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Debug;
using UnityEngine;

public class ItemDispenser : MonoBehaviour
{
	private class SpawnPoint
	{
		public Transform SpawnParent;

		public GameObject ActiveItem;
	}

	[SerializeField]
	private GameObject _itemPrefab;

	public string Sound;

	[SerializeField]
	private List<Transform> _spawnPoints = new List<Transform>();

	public float DispenseDelay = 3f;

	/// <summary>
	/// Runtime records paired with _spawnPoints; ActiveItem is the last item dispensed at that
	/// point.
	/// </summary>
	private List<SpawnPoint> _spawnInstances = new List<SpawnPoint>();

	private Transform _firstSpawn;

	private int _currentSpawnIndex;

	private bool _active = true;

	/// <summary>
	/// A negative value means no countdown is running; the initial 0 lets the first empty point
	/// dispense on the first frame.
	/// </summary>
	private float _nextDispense;

	public bool Active
	{
		get
		{
			return _active;
		}
		set
		{
			_active = value;
		}
	}

	private void KillDeadSpawns()
	{
		// Drops destroyed or unassigned transforms so Start never dereferences a null.
		_spawnPoints.RemoveAll((Transform t) => t == null);
	}

	private void Start()
	{
		KillDeadSpawns();
		foreach (Transform spawnPoint in _spawnPoints)
		{
			if (spawnPoint.GetComponent<Renderer>() != null)
			{
				// Spawn point markers are hidden until their point is empty and waiting.
				spawnPoint.GetComponent<Renderer>().enabled = false;
			}
			SpawnPoint spawnInstance = new SpawnPoint();
			spawnInstance.SpawnParent = spawnPoint;
			if (_firstSpawn == null)
			{
				_firstSpawn = spawnPoint;
			}
			_spawnInstances.Add(spawnInstance);
		}
		if (_spawnInstances.Count == 0)
		{
			SpawnPoint spawnInstance = new SpawnPoint();
			spawnInstance.SpawnParent = base.transform;
			_spawnInstances.Add(spawnInstance);
		}
		Active = true;
	}

	private void Update()
	{
		for (int i = 0; i < _spawnInstances.Count; i++)
		{
			SpawnPoint spawnPoint = _spawnInstances[i];
			if (Active && spawnPoint.SpawnParent != _firstSpawn)
			{
				// An item still parented to its point counts as present; picking it up or
				// reparenting it triggers a respawn.
				if (spawnPoint.ActiveItem != null && spawnPoint.ActiveItem.transform.parent == spawnPoint.SpawnParent)
				{
					continue;
				}
				if (spawnPoint.SpawnParent != null && spawnPoint.SpawnParent.GetComponent<Renderer>() != null)
				{
					spawnPoint.SpawnParent.GetComponent<Renderer>().enabled = true;
				}
				if (_nextDispense < 0f)
				{
					// Starts the shared countdown; only one point is filled per expiry, after
					// which the next empty point starts a new countdown.
					_nextDispense = Time.time + DispenseDelay;
				}
				else if (Time.time > _nextDispense)
				{
					spawnPoint.ActiveItem = DispenseItem(spawnPoint.SpawnParent);
					_nextDispense = -1f;
				}
			}
			else if (spawnPoint.ActiveItem != null)
			{
				// Runs for the first spawn point as well as for every point while inactive, so any
				// item there is destroyed.
				if (spawnPoint.SpawnParent != null && spawnPoint.SpawnParent.GetComponent<Renderer>() != null)
				{
					spawnPoint.SpawnParent.GetComponent<Renderer>().enabled = false;
				}
				Object.Destroy(spawnPoint.ActiveItem);
			}
		}
	}

	private GameObject DispenseItem(Transform spawnParent)
	{
		if (_itemPrefab != null)
		{
			GameObject item = Object.Instantiate(_itemPrefab);
			Vector3 position = ((spawnParent != null) ? spawnParent.transform.position : base.transform.position);
			// Parenting via the transform property keeps world position, so the position is set
			// explicitly.
			item.transform.parent = spawnParent;
			item.transform.position = position;
			MelbetixAudio.PostEventAt(Sound, base.transform.position, null);
			return item;
		}
		DebugMelbetix.LogError("No prefab!");
		return null;
	}
}
