/*
 * Spawns PickupCount copies of SpawnPrefab, spaced evenly on a circle of Radius around this
 * object. If SpawnTime is positive, it shows them one at a time every SpawnTime seconds. On each
 * stepped update it spins them around the object's up axis, and it deactivates this object once
 * every pickup has been destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky.Gameplay.Player;

public class OrbitingPickups : Element, IGrantShimmers
{
    public GameObject SpawnPrefab;
    public int PickupCount = 4;
    public float Radius = 2f;
    public float Speed = 5f;
    public float SpawnTime = .5f;

    private List<GameObject> _spawned = new List<GameObject>();

    public int ShimmerSpawnCount
    {
        get
        {
            // This is the per-prefab shimmer count times PickupCount, because each pickup is a
            // full copy of the prefab.
            return HelperFunctions.CountShimmersInPrefab(SpawnPrefab) * PickupCount;
        }
    }

    public int SpecialSpawnCount
    {
        get
        {
            return HelperFunctions.CountSpecialsInPrefab(SpawnPrefab) * PickupCount;
        }
    }

    void Start()
    {
        // The zero check also skips the coroutine and the stepped-update registration, so an empty
        // ring does no work.
        if (PickupCount == 0 || SpawnPrefab == null || !ValidateInMode.CheckObjectIsValid(SpawnPrefab))
        {
            return;
        }
        // For example, 4 pickups gives 90 degrees, so the pickups sit at 0, 90, 180 and 270.
        float angleDistance = 360f / PickupCount;
        for (int i = 0; i < PickupCount; i++)
        {
            SpawnPickup(angleDistance * i);
        }

        if (SpawnTime > 0)
        {
            StartCoroutine(ActivateOverTime(SpawnTime));
        }

        DelayedWork.AddDynamicallyStepped(PlayerController.Instance.gameObject, this, SteppedUpdate);
    }

    private void SpawnPickup(float angle)
    {
        // Each pickup is placed at Radius along world right and then swung by its angle, so angle
        // 0 is the starting point of the ring.
        GameObject instance = Instantiate<GameObject>(SpawnPrefab, transform.position + Vector3.right * Radius, Quaternion.identity);
        instance.transform.RotateAround(transform.position, transform.up, angle);
        _spawned.Add(instance);
        if (SpawnTime > 0)
        {
            // The pickup stays hidden until ActivateOverTime reveals it.
            instance.SetActive(false);
        }
        instance.transform.parent = transform;
    }


    private IEnumerator ActivateOverTime(float time)
    {
        int idx = 0;
        while (idx < PickupCount)
        {
            _spawned[idx].SetActive(true);
            PlayEffectOnEnable.PrimeAndPlay(_spawned[idx]);
            // Reveals are staggered, so the last pickup appears (PickupCount - 1) * SpawnTime
            // seconds after the first.
            yield return new WaitForSeconds(time);
            idx++;
        }
        yield return null;
    }


    private void SteppedUpdate(float deltaTime)
    {
        bool hasChildren = false;
        for (int i = 0; i < _spawned.Count; i++)
        {
            // Destroyed pickups compare equal to null through Unity's object equality. Hidden
            // pickups still count, so this object stays active while they wait to appear.
            if (_spawned[i] != null)
            {
                hasChildren = true;
                if (Speed != 0)
                {
                    // Each step advances the ring by deltaTime * Speed degrees. A negative Speed
                    // spins it the other way.
                    _spawned[i].transform.RotateAround(transform.position, transform.up, deltaTime * Speed);
                }
            }
        }

        if (!hasChildren)
        {
            gameObject.SetActive(false);
        }
    }
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, Radius);
    }
}
