/*
 * Spawns the configured pickup effect in response to swipe interaction events, at _spawnFromHere
 * if set or else at this object. The number of spawns and the swipe interval between them are
 * limited.
 */
using Melbetix.SuperLucky.Gameplay.Pickups;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

namespace SuperLucky.Gameplay.Pickups
{
	public class SpawnPickupOnTailSwipe : Element
	{
		[SerializeField]
		private PickupSpawnData _pickupSpawnData;

		[SerializeField]
		private bool _useObjectRotation;

		[SerializeField]
		private bool _randomizeRotation = true;

		[SerializeField]
		private int _timesToSpawn = 1;
		private int _currentTimesSpawned = 0;
		[Tooltip("If a positive number is specified here, spawns will only occur every number of swipes.")]
		[SerializeField]
		private int _spawnEveryXSwipes = 1;
		private int _currentSwipeCount = 0;

		[SerializeField]
		private Transform _spawnFromHere;
		private Rigidbody _rb;

		private bool _canSpawn = true;

		private void Start()
		{
			_rb = GetComponent<Rigidbody>();
			// Without a Rigidbody this component removes itself before registering for swipe
			// events, so it never spawns.
			if (_rb == null)
			{
				Destroy(this);
				return;
			}

			Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);

			// Clamping to at least 1 keeps the modulo in SpawnPickups from dividing by zero.
			if (_spawnEveryXSwipes <= 1)
			{
				_spawnEveryXSwipes = 1;
			}
		}

		private void SpawnPickups()
		{
			// A negative _timesToSpawn allows unlimited spawns; otherwise _canSpawn stays false
			// once the limit is reached.
			if (_timesToSpawn < 0 || _currentTimesSpawned < _timesToSpawn)
			{
				_canSpawn = true;
			}

			if (_pickupSpawnData == null)
			{
				return;
			}

			// The count is raised before this check, so with an interval of 3 spawns happen on
			// swipes 3, 6, 9 and so on.
			if (_canSpawn && _currentSwipeCount % _spawnEveryXSwipes == 0)
			{
				Quaternion rotation = new Quaternion();
				Vector3 position = new Vector3(0.0f, 0.0f, 0.0f);

				if (_spawnFromHere != null)
				{
					rotation = _useObjectRotation ? _spawnFromHere.rotation : Quaternion.identity;
				}
				else
				{
					rotation = _useObjectRotation ? transform.rotation : Quaternion.identity;
				}

				if (_randomizeRotation)
				{
					rotation *= Quaternion.AngleAxis(Random.value * 360.0f, Vector3.up);
				}

				if (_spawnFromHere != null)
				{
					position = _spawnFromHere.position;
				}
				else
				{
					position = transform.position;
				}

				_pickupSpawnData.DoEffect(position, rotation);
				_currentTimesSpawned += 1;
				// This is cleared after each spawn, and the next call sets it again only if the
				// limit allows.
				_canSpawn = false;
			}
		}

		private void OnSwipeInteraction(SwipeInteractionEvent e)
		{
			e.Accept();
			_currentSwipeCount += 1;
			SpawnPickups();
		}
	}
}
