/*
 * Spawns a random prefab from the list at PrefabListPath with a random rotation, and can launch it
 * toward the main camera with a random spin; SpawnObjectOnBallHitEvent calls it on ball hits.
 */
using UnityEngine;

public class PrefabListSpawner : MonoBehaviour
{
	public string PrefabListPath;
	public bool LaunchObject;
	public bool ThereCanOnlyBeOne = true;
	private GameObject _lastSpawned;

	public void SpawnSomething(Vector3 position)
	{
		// Unity compares a destroyed object equal to null, so spawning is allowed again once the
		// last spawn is destroyed.
		if (ThereCanOnlyBeOne && _lastSpawned != null)
		{
			return;
		}

		PrefabList list = PrefabList.GetList(PrefabListPath);
		if (list != null)
		{
			GameObject spawned = list.CreateRandomPrefab(position, Random.rotation);
			if (spawned != null)
			{
				_lastSpawned = spawned;
				if (LaunchObject && spawned.GetComponent<Rigidbody>() != null)
				{
					spawned.GetComponent<Rigidbody>().isKinematic = false;
					spawned.GetComponent<Rigidbody>().angularVelocity = Random.onUnitSphere * 90f;
					HelperFunctions.LaunchAt(spawned.GetComponent<Rigidbody>(), Camera.main.transform.position, true, 5f);
				}
			}
		}
	}
}
