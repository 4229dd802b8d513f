/*
 * When destroyed during real gameplay, spawns HowMany copies of ThingToSpawn evenly around a
 * circle of SpawnRadius, each facing the centre. A copy with PlayEffectBeforeEnable is deactivated
 * and handed to it. Otherwise it may be launched outward to LaunchRadius if it has a non-kinematic
 * rigidbody. NPCs are also told to wait until they land.
 */
using Melbetix.Unity.Physics;
using Melbetix.SuperLucky.Global;
using UnityEngine;

public class SpawnRingOfThingsOnDestroy : MonoBehaviour
{
	public GameObject ThingToSpawn;

	public float SpawnRadius = 3f;
	public float SpawnAngleOffset;
	public int HowMany = 6;

	public bool LaunchInsteadOfSpawn;
	public float LaunchRadius = 6f;
	public float MinimumLaunchSpeed = 16f;

	private GameObject _monitoring;
	private bool _didSpawn;
	
	private void DoSpawn()
	{
		if (_didSpawn)
		{
			return;
		}
		// Set before the null check, so the ring is attempted at most once.
		_didSpawn = true;

		if (ThingToSpawn == null)
		{
			return;
		}
		
		for (int i = 0; i < HowMany; i ++)
		{
			// HowMany 6 with no offset gives angles 0, 60, 120, 180, 240, 300.
			float angle = (float)i / HowMany * 360f + SpawnAngleOffset;
			Quaternion rot = Quaternion.AngleAxis(angle, Vector3.up);
			Vector3 toSpawn = transform.position + rot * Vector3.forward * SpawnRadius;
			// Turned 180 degrees so the copy faces the centre; the launch target below negates
			// this to point outward.
			rot = Quaternion.AngleAxis(angle + 180f, Vector3.up);

			var spawned = Instantiate(ThingToSpawn, toSpawn, rot);
			PlayEffectBeforeEnable playEffect = spawned.GetComponent<PlayEffectBeforeEnable>();
			if (playEffect != null)
			{
				spawned.SetActive(false);
				playEffect.DoTheThing();
			}
			else if (LaunchInsteadOfSpawn)
			{
				Rigidbody spawnedRigidbody = spawned.GetComponent<Rigidbody>();
				if (spawnedRigidbody != null && !spawnedRigidbody.isKinematic)
				{
					// Lies on the same ray as the spawn point, LaunchRadius from the centre.
					Vector3 target = transform.position - rot * Vector3.forward * LaunchRadius;
					Vector3 launchVelocity = Ballistics.CalculateLaunchVelocity(toSpawn, target, -Physics.gravity.y, MinimumLaunchSpeed);
					spawnedRigidbody.velocity = launchVelocity;

					NPCElement npc = spawned.GetComponent<NPCElement>();
					if (npc != null)
					{
						//Prevent the npc from brazenly moving ahead while it still is thrown in the air.
						launchVelocity.y = 0f;
						Vector3 offset = target - spawnedRigidbody.position;
						offset.y = 0f;
						if (offset.sqrMagnitude > 0f)
						{
							// Horizontal distance over horizontal speed, since y was zeroed; 3
							// units at 6 units per second gives a 0.5 second wait.
							float delay = offset.magnitude / launchVelocity.magnitude;
							npc.WaitAsIfThrown(delay);
						}
					}
				}
			}
		}
	}
	
	private void OnDestroy()
	{
		// OnDestroy also runs when scenes unload, so spawning happens only while GameConfiguration
		// reports the game is really running.
		if (!GameConfiguration.IsGameReallyRunning)
		{
			return;
		}
		//This is a bad idea to do on destroy.  We should really be periodically checking for problems, but whatever.
		DoSpawn();
	}
}
