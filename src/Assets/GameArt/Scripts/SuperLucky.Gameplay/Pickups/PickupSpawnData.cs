/*
 * Turns a single world position into a pickup reward. DoEffect shifts the position by an offset,
 * then either asks the player to spawn coins through an event or, for prefabs, fills a pooled
 * array of target points and hands it to a coroutine. The points form a ring, a random disc or a
 * line, and the coroutine instantiates the prefabs over the delivery duration. An optional begin
 * effect then plays at the shifted position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melbetix.Events;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Events;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Global;
using Melbetix.Core.Pool;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Melbetix.SuperLucky.Gameplay.Pickups
{
	[CreateAssetMenu(menuName = "Effects/PickupSpawnData", fileName = "PickupSpawnData", order = 2)]
	public class PickupSpawnData : ScriptableObject
	{
		public enum SpawnType
		{
			CoinSwoosh,
			Prefab
		}

		public enum SpawnPattern
		{
			Ring,
			CircleCluster,
			Line
		}

		public enum SpawnPatternDeliveryMethod
		{
			BloopIn,
			Fountain
		}

		/// <summary>
		/// Passed to LaunchAt as the minimum speed for every fountain-launched object.
		/// </summary>
		private const float MinimumFountainSpeed = 10;

		[SerializeField]
		private SpawnType _spawnType;

		[SerializeField]
		private SpawnCoinReceiver.RewardType _coinSwooshRewardType;

		[SerializeField]
		private EffectData _beginEffect;

		/// <summary>
		/// Sets the pooled array length and the divisor for line spacing and spawn delay; zero
		/// makes DoEffect return before doing anything.
		/// </summary>
		[SerializeField]
		private int _spawnCount = 1;

		[Header("Prefab-only Settings")]
		[SerializeField]
		private GameObject _prefab;

		[SerializeField]
		private SpawnPattern _pattern;

		[SerializeField]
		private SpawnPatternDeliveryMethod _delivery;

		/// <summary>
		/// Radius of the ring and cluster patterns, and the length the line pattern is divided
		/// over.
		/// </summary>
		[SerializeField]
		private float _deliveryRadius = 2;

		[SerializeField]
		private float _deliveryDuration = 0.25f;

		/// <summary>
		/// Added in world space and not rotated, so it moves prefabs, the coin event and the begin
		/// effect alike.
		/// </summary>
		[SerializeField]
		private Vector3 _spawnOffset;

		private ObjectPool<Vector3[]> _pointPool;
		private bool _initialized;

		private void Initialize()
		{
			if (_initialized)
			{
				return;
			}

			// Arrays are created with the spawn count as their length, and the pattern fillers and
			// spawn loops iterate over that length.
			_pointPool = new ObjectPool<Vector3[]>(() => { return new Vector3[_spawnCount]; }, null, 1, 1);
		}

		private void SetLinePoints(Vector3[] points, Vector3 position, Quaternion rotation)
		{
			var forward = rotation * Vector3.forward;
			// With radius 2 and count 4 the increment is 0.5, so points sit 0, 0.5, 1 and 1.5
			// units ahead; the last point stops one step short of the radius.
			var increment = _deliveryRadius / _spawnCount;
			for (int i = 0; i < points.Length; i++)
			{
				points[i] = position + forward * increment * i;
			}
		}

		private void SetClusterPoints(Vector3[] points, Vector3 position, Quaternion rotation)
		{
			for (int i = 0; i < points.Length; i++)
			{
				// The disc's y is mapped to local Z, so the cluster lies flat in the rotated XZ
				// plane.
				var p = Random.insideUnitCircle * _deliveryRadius;
				points[i] = position + rotation * new Vector3(p.x, 0, p.y);
			}
		}

		private void SetCirclePoints(Vector3[] points, Vector3 position, Quaternion rotation)
		{
			for (int i = 0; i < points.Length; i++)
			{
				// With 4 points theta is 0, π/2, π and 3π/2, giving evenly spaced points on the
				// ring.
				var theta = i / (float)points.Length * Mathf.PI * 2;
				points[i] = position + rotation * new Vector3(Mathf.Cos(theta) * _deliveryRadius, 0, Mathf.Sin(theta) * _deliveryRadius);
			}
		}

		private GameObject CreateObject(Vector3 position, Quaternion rotation)
		{
			return Instantiate(_prefab, position, rotation);
		}

		private IEnumerator DoBloopIn(Vector3[] points, Quaternion rotation)
		{
			// With the default 0.25 s and 5 spawns, objects appear 0.05 s apart; a zero duration
			// spawns all of them in one frame.
			var spawnDelay = _deliveryDuration / _spawnCount;
			for (int i = 0; i < points.Length; i++)
			{
				var go = CreateObject(points[i], rotation);
				PlayEffectOnEnable.PrimeAndPlay(go);

				if (spawnDelay > 0.0f)
				{
					yield return new WaitForSeconds(spawnDelay);
				}
			}
		}

		private IEnumerator DoFountain(Vector3[] points, Vector3 position, Quaternion rotation)
		{
			var spawnDelay = _deliveryDuration / _spawnCount;
			for (int i = 0; i < points.Length; i++)
			{
				// Every fountain object starts at the center and is launched out to its own point.
				var go = CreateObject(position, rotation);
				// Colliders stay off for 0.15 s after launch; the null check covers objects
				// destroyed before the delayed callback runs.
				HelperFunctions.ToggleAllColliders(go.transform, false);
				StaticCoroutine.Do(() =>
				{
					if (go != null)
					{
						HelperFunctions.ToggleAllColliders(go.transform, true);
					}
				}, 0.15f);
				HelperFunctions.LaunchAt(go.transform, points[i], true, MinimumFountainSpeed);
				if (spawnDelay > 0.0f)
				{
					yield return new WaitForSeconds(spawnDelay);
				}
			}
		}

		private void DoCoinSwoosh(Vector3 position)
		{
			// Coins are requested only while a living player exists and the game is running;
			// otherwise this call spawns nothing.
			if (PlayerController.Instance != null && !PlayerController.Instance.IsDead && GameConfiguration.IsGameReallyRunning)
			{
				PlayerController.Instance.SendEvent(new SpawnCoinEvent(position, _coinSwooshRewardType, _spawnCount));
			}
		}

		private void DoPrefabSpawn(Vector3 position, Quaternion rotation)
		{
			if (_prefab == null)
			{
				return;
			}

			Initialize();

			// The array is filled by the pattern, then read by the delivery coroutine across later
			// frames.
			var points = _pointPool.GetObject();
			switch (_pattern)
			{
				case SpawnPattern.Ring:
					SetCirclePoints(points, position, rotation);
					break;

				case SpawnPattern.CircleCluster:
					SetClusterPoints(points, position, rotation);
					break;

				case SpawnPattern.Line:
					SetLinePoints(points, position, rotation);
					break;
			}

			switch (_delivery)
			{
				case SpawnPatternDeliveryMethod.BloopIn:
					StaticCoroutine.Do(DoBloopIn(points, rotation));
					break;

				case SpawnPatternDeliveryMethod.Fountain:
					StaticCoroutine.Do(DoFountain(points, position, rotation));
					break;
			}
		}

		public void DoEffect(Vector3 position, Quaternion rotation)
		{
			if (_spawnCount == 0)
			{
				return;
			}

			position += _spawnOffset;

			if (_spawnType == SpawnType.CoinSwoosh)
			{
				DoCoinSwoosh(position);
			}
			else
			{
				DoPrefabSpawn(position, rotation);
			}

			// The begin effect fires right away, while prefab spawns may still be running in the
			// coroutine.
			if (_beginEffect != null)
			{
				_beginEffect.DoEffects(position, rotation);
			}
		}
	}
}
