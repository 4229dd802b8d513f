/*
 * Each time the object is enabled, spawns the configured pickup effect at the object's position,
 * except while a level loads or play mode appears to be exiting.
 */
using Melbetix.SuperLucky.Gameplay.Pickups;
using UnityEngine;

namespace SuperLucky.Gameplay.Pickups
{
	public class SpawnPickupOnEnable : MonoBehaviour
	{
		[SerializeField]
		private PickupSpawnData _pickupSpawnData;

		[SerializeField]
		private bool _useObjectRotation;

		[SerializeField]
		private bool _randomizeRotation = true;

		private void SpawnPickups()
		{
			if (_pickupSpawnData == null)
			{
				return;
			}

			// The rotation is either the object's own or identity, optionally turned by a random
			// yaw around world up.
			Quaternion rotation = _useObjectRotation ? transform.rotation : Quaternion.identity;
			if (_randomizeRotation)
			{
				rotation *= Quaternion.AngleAxis(Random.value * 360.0f, Vector3.up);
			}

			_pickupSpawnData.DoEffect(transform.position, rotation);
		}

		private void OnEnable()
		{
			// Enables during level loading or play-mode exit are skipped.
			if (Game.IsLoadingLevel)
			{
				return;
			}
			if (Game.DoesItLookLikeAppIsExitingPlayMode)
			{
				return;
			}

			SpawnPickups();
		}
	}
}
