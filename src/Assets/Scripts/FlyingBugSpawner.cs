/*
 * Keeps up to MaximumToSpawn instances of Prefab alive as children of this object and adds them
 * one at a time. CheckPopulation runs as repeated delayed work and removes destroyed instances.
 * When no spawn is pending and the count is under the limit, it schedules SpawnSingle after a
 * random SpawnDelay. The _readyToSpawn flag stays false until that spawn runs, so at most one
 * spawn is queued.
 */
using System;
using System.Collections.Generic;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public class FlyingBugSpawner : MonoBehaviour {
  public GameObject Prefab;

  public int MaximumToSpawn = 6;

  public RangeValue SpawnDelay = new RangeValue(1.0f, 2.0f);

  public Transform TargetAnchor;
  public float TargetOffset = 4.0f;
  public float TargetYOffset = 1.0f;

  private readonly List<GameObject> _spawnedObjects = new List<GameObject>();

  private bool _readyToSpawn = true;

  private void Start() {
    DelayedWork.AddRepeated(new DelayedWorkAction(this, this.CheckPopulation, null));
  }

  private void BringOutTheDead() {
    // Destroyed Unity objects compare equal to null, so bugs destroyed elsewhere are dropped here
    // and their slots become free.
    this._spawnedObjects.RemoveAll(o => o == null);
  }

  private void CheckPopulation() {
    this.BringOutTheDead();

    if (this._readyToSpawn) {
      if (this._spawnedObjects.Count < this.MaximumToSpawn) {
        this._readyToSpawn = false;
        HelperFunctions.DelayAction(this, this.SpawnSingle, this.SpawnDelay.RandomInRange);
      }
    }
  }

  private void SpawnSingle() {
    // Re-armed even when Prefab is null, so the next CheckPopulation can schedule another attempt.
    this._readyToSpawn = true;

    if (this.Prefab != null) {
      GameObject spawnedObject = GameObject.Instantiate(this.Prefab, this.transform.position, this.transform.rotation);
      this._spawnedObjects.Add(spawnedObject);

      spawnedObject.transform.parent = this.transform;

      if (this.TargetAnchor != null) {
        FlyingBugWaypointController controller = spawnedObject.GetComponent<FlyingBugWaypointController>();
        if (controller != null) {
          // A random horizontal direction scaled by a random length up to TargetOffset. For
          // example, TargetOffset 4 with Random.value 0.5 gives a point 2 units from the anchor.
          Vector3 offset = Quaternion.AngleAxis(UnityEngine.Random.value * 360.0f, Vector3.up) * (Vector3.forward) * (this.TargetOffset * UnityEngine.Random.value);
          // The height replaces the flat offset's y (which is 0) with a random value between 0 and
          // TargetYOffset.
          offset.y = UnityEngine.Random.value * this.TargetYOffset;
          controller.SetOriginPosition(this.TargetAnchor.position + offset);
        }
      }
    }
  }
}
