/*
 * Runs a stationary NPC that, while it has a target, holds position and stomps on a cooldown with
 * optional random jitter. It flees once its health falls to a threshold, and without a target it
 * falls back to UpdatePassive. DoUpdate only plays the warning and stomp animations and records
 * the stomp time. DoAttack creates the projectile or damage ring, shakes the camera, rerolls the
 * jitter and re-arms the warning; this class does not call DoAttack itself. A repeated delayed
 * action smoothly turns the waiting body toward the target.
 */
namespace Melbetix.SuperLucky.Gameplay.Npc
{
	using Melbetix.SuperLucky.Interactions;
	using Melbetix.Unity.ProjectileSystem;
	using UnityEngine;

	public class NpcStationaryStompController : NPCControllerElement
	{
		[Tooltip("NPC will spawn this prefab when its time to stomp. Usually 'ExpandingDamageRing.prefab'")]
		public GameObject StompRingPrefab;
		[Tooltip("Stomp can happen after StompCooldown +/- StompRandomness*.5f")]
		public float StompRandomness = 0f;
		/// <summary>
		/// Stays 0 until DoAttack runs with nonzero StompRandomness.
		/// </summary>
		private float _currentStompRandom;
		[Tooltip("How much time between stomps")]
		public float StompCooldown = 2;
		[Tooltip("The NPC will flee when health is <= MinHealthToStomp")]
		public int MinHealthToStomp = 1;
		[Tooltip("How fast the NPC flees when its health is <= MinHealthToStomp")]
		public float FleeSpeed = 5;
		[SerializeField]
		private ProjectileSpawner _projectileSpawnerOverride;
		[SerializeField]
		private Animator _animator;
		/// <summary>
		/// Starts in the past so the first stomp can fire at once: at Time.time 0 with cooldown 2,
		/// 0 &gt;= -10 + 2 holds.
		/// </summary>
		private float _lastTimeStomped = -10f;
		/// <summary>
		/// Warning lead time: with last stomp at 10, cooldown 2 and jitter 0.3, the wobble plays at
		/// 11.8 and the stomp at 12.3.
		/// </summary>
		private float _warningAnimationDelay = 0.5f;
		private bool _signaledStomp = false;

		protected virtual void Start()
		{
			Events.RegisterEventHandler<NPCTargetChangedEvent>(OnTargetChanged);
			Events.RegisterEventHandler<NPCStateChangedEvent>(OnStateChange);
			DelayedWork.AddRepeated(new DelayedTimedWorkAction(this, VisualUpdate), 4);
			if (_animator == null)
			{
				_animator = GetComponent<Animator>();
			}
			if (_projectileSpawnerOverride == null)
			{
				_projectileSpawnerOverride = GetComponent<ProjectileSpawner>();
			}
		}

		private void OnTargetChanged(NPCTargetChangedEvent e)
		{

		}

		private void OnStateChange(NPCStateChangedEvent e)
		{

		}

		public override void DoUpdate(float deltaTime)
		{
			if (NPC.Target != null)
			{
				var health = GetComponent<Melbetix.SuperLucky.Gameplay.Character.CharacterHealth>();
				// Without a health component the NPC always stomps; at exactly MinHealthToStomp it
				// flees.
				bool shouldStomp = health == null || health.CurrentHealth > MinHealthToStomp;

				if (_animator != null && !_signaledStomp && Time.time >= _lastTimeStomped + StompCooldown + _currentStompRandom - _warningAnimationDelay && shouldStomp)
				{
					_animator.SetTrigger("Wobble");
					_signaledStomp = true;
				}
				// If above the health threshold, stomp at the target
				if (Time.time >= _lastTimeStomped + StompCooldown + _currentStompRandom && shouldStomp)
				{
					if (_animator != null)
					{
						_animator.SetTrigger("Stomp");
					}
					_lastTimeStomped = Time.time;
				}

				// If above the health threshold, stomp at the target
				if (shouldStomp)
				{
					// Waypoint on the target with zero speed, so the motor holds position.
					NPC.Waypoint = NPC.Target.transform.position;
					NPC.SetTargetSpeed(0);
				}

				// Otherwise, flee from the target
				else
				{
					// Flee point is 10 units directly away from the target on every update.
					NPC.Waypoint = NPC.transform.position + (NPC.transform.position - NPC.Target.transform.position).normalized * 10;
					NPC.SetTargetSpeed(FleeSpeed);
				}

				// Move to the waypoint
				NPC.ApplyMotor(NPC.Waypoint, deltaTime);
			}
			else
			{
				UpdatePassive(deltaTime);
			}
		}

		public void DoAttack()
		{
			// Allow the attack to be scheduled again.
			_signaledStomp = false;

			// A projectile spawner, assigned or found at Start, takes priority over the ring
			// prefab.
			if (_projectileSpawnerOverride)
			{
				_projectileSpawnerOverride.Spawn(-1f);
				Melbetix.SuperLucky.Camera.CameraMotor.Instance.SetCameraShake();
				if (StompRandomness != 0f)
				{
					// With StompRandomness 1 the next stomp shifts by between -0.5 and 0.5
					// seconds.
					_currentStompRandom = Random.Range(-StompRandomness * 0.5f, StompRandomness * 0.5f);
				}
			}
			else
			{
				Instantiate(StompRingPrefab, transform.position, Quaternion.identity);
				Melbetix.SuperLucky.Camera.CameraMotor.Instance.SetCameraShake();
				if (StompRandomness != 0f)
				{
					_currentStompRandom = Random.Range(-StompRandomness * 0.5f, StompRandomness * 0.5f);
				}
			}
		}

		private void VisualUpdate(float deltaTime)
		{
			// Only rotates a living, waiting, unstunned NPC that has a target.
			if (NPC.IsAlive && NPC.IsWaiting && NPC.Target != null && NPC.State != NPCState.Stunned)
			{
				if (NPC.Visual == null)
				{
					return;
				}

				Vector3 offset = NPC.Target.transform.position - transform.position;
				if (NPC.Visual.AnimationSpeedIsHorizontal)
				{
					offset.y = 0.0f;
				}

				if (NPC.ActiveMotor == null)
				{
					return;
				}

				// Skips near-zero offsets, where LookRotation has no usable direction.
				if (offset.sqrMagnitude > 0.1f)
				{
					NPC.ActiveMotor.Rotation = Quaternion.Lerp(
					  NPC.ActiveMotor.Rotation,
					  Quaternion.LookRotation(offset),
					  NPC.Visual.BodyLerpSpeed * deltaTime);
				}
			}
		}
	}
}
