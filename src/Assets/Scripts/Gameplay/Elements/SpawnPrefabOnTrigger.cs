/*
 * Listens for a named shared trigger and, on each firing, instantiates a prefab at its own
 * position with the prefab's rotation. The prefab is looked up by name if no reference is set.
 * SpawnsRemaining either counts down, where negative means unlimited, or caps how many spawned
 * objects are alive at once. After every firing that passes these checks, it sends an OnSpawn
 * platform action event.
 */
using UnityEngine;
using System.Collections.Generic;
using Melbetix.Events;
using Melbetix.Unity.Events;
using Melbetix.SuperLucky.EditorHelpers;

public class SpawnPrefabOnTrigger : Element
{
	[SharedTrigger(VisualLinkType.Trigger, false)]
	public string SpawnTrigger;
	public string PrefabName;
	
	public GameObject PrefabReference;
	
	[Tooltip("If set, SpawnsRemaining will never decrement, and instead, it will be used as a \"max active spawns\" field")]
	public bool SpawnsRemainingIsCap;
	public int SpawnsRemaining = -1;
	public float Cooldown = -1;
	
	private List<GameObject> _spawnedObjects = new List<GameObject>();
	
	/// <summary>
	/// Walks backwards so RemoveAt does not shift unvisited entries; destroyed Unity objects
	/// compare equal to null.
	/// </summary>
	private void BringOutTheDead()
	{
		//Removes all destroyed objects from our list so that we don't maintain empty references
		if (_spawnedObjects.Count == 0)
		{
			return;
		}
		for (int i = _spawnedObjects.Count - 1; i >= 0; i--)
		{
			GameObject obj = _spawnedObjects[i];
			if (obj != null)
			{
				continue;
			}
			
			_spawnedObjects.RemoveAt(i);
		}
	}
	
	private void Start()
	{
		SharedTrigger.Listen(this, OnSpawnTrigger, SpawnTrigger, Cooldown);
	}
	
	private void OnSpawnTrigger()
	{
		// Zero blocks spawning in both modes; the default -1 never reaches zero because it only
		// decrements while positive.
		if (SpawnsRemaining == 0)
		{
			return;
		}
		
		if (PrefabReference == null)
		{
			// Looked up only while unset, so a failed lookup is retried on the next trigger.
			PrefabReference = GameDB.GetPrefab(PrefabName);
		}
		
		if (SpawnsRemainingIsCap)
		{
			this.BringOutTheDead();
			// With a cap of 3 and three live spawns, nothing is spawned.
			if (_spawnedObjects.Count >= SpawnsRemaining)
			{
				return;
			}
		}
		else if (SpawnsRemaining > 0)
		{
			SpawnsRemaining--;
		}
		
		if (PrefabReference != null && ValidateInMode.CheckObjectIsValid(PrefabReference))
		{
			GameObject spawned = Instantiate(PrefabReference, transform.position, PrefabReference.transform.rotation);
			//Track this so that we know how many we've made.
			_spawnedObjects.Add(spawned);
		}
		
		//This is not the best, but oh well.
		Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnSpawn));
	}
	
	private void OnDrawGizmos()
	{
		VisualLinkManager.DrawInputTrigger(SpawnTrigger, this);
	}
}
