/*
 * Runs a stationary spawner that, once the player comes within range, plays an alert, spawns one
 * object and then stuns itself before becoming ready again. Each phase is a bool plus a start
 * timestamp compared against Time.time on every update, instead of coroutines. An outside stun
 * event takes the same path as the self-stun, cancelling the spawn phase.
 */
namespace Melbetix.SuperLucky.Gameplay.Npc
{
  using UnityEngine;
  using Melbetix.SuperLucky.Interactions;
	using Melbetix.SuperLucky.Gameplay.Player;

  public class NpcStationarySpawnerController : NPCControllerElement
	{
		[SerializeField]
		private GameObject _spawnGameObject;
		[SerializeField]
		private float _spawnRange = 10f;
		[SerializeField]
		private float _stunLength = 4f;
		[SerializeField]
		private Vector3 _spawnPositionOffset = new Vector3();

		private GameObject _spawnTarget;
		private float _delayAfterAlert = 1.0f;
		/// <summary>
		/// True while waiting for the player; a new alert and spawn cycle can only start when it is
		/// set.
		/// </summary>
		private bool _spawnCompleted = true;
		private bool _alertingCompleted = false;
		private bool _spawning = false;
		private bool _stunned = false;
		private bool _recovering = false;
		/// <summary>
		/// These timings are fixed: with defaults, a player who stays in range sees a spawn about
		/// every 6.5 s (0.5 alert, 1 spawning, 4 stun, 1 recovery).
		/// </summary>
		private float _alertLength = .5f;
		private float _spawningTime = 1f;
		private float _recoveryLength = 1f;
		private float _lastTimeAlertStarted = 0f;
		private float _lastTimeStunned = 0f;
		private float _lastTimeRecoveryStarted = 0f;
		private float _lastTimeSpawningStarted = 0f;

		void Start()
		{
			Events.RegisterEventHandler<WasStunnedEvent>(OnStun);
		}
		
		private void OnStun(WasStunnedEvent e)
		{
			DoStun();
		}

		private void DoStun()
		{
			// A zero stun length skips the animations and NPC stun but still runs the stunned and
			// recovering bookkeeping, which then ends on the next updates.
			if (!_stunned && _stunLength > 0f)
			{
				NPC.Visual.Animator.SetTrigger("Stunned");
			}
			_spawning = false;
			_stunned = true;
			_alertingCompleted = false;
			_lastTimeStunned = Time.time;
			if (_stunLength > 0f)
			{
				NPC.StunFor(_stunLength, false);
				NPC.Visual.Animator.SetTrigger("Wobble");
			}
		}

		private void DoSpawn()
		{
			if (_spawnGameObject != null)
			{
				Instantiate(_spawnGameObject, transform.position + _spawnPositionOffset, transform.rotation);
			}
		}

		public override void DoUpdate(float deltaTime)
		{
			if (_spawnCompleted && Vector3.SqrMagnitude(PlayerController.Instance.transform.position - transform.position) < _spawnRange * _spawnRange)
			{
				_spawnTarget = PlayerController.Instance.gameObject;
				_spawnCompleted = false;
				NPC.Visual.Animator.SetTrigger("Alert");
				_lastTimeAlertStarted = Time.time;
			}

			// Nothing else runs until a cycle is in progress.
			if (_spawnCompleted)
			{
				return;
			}

			if (_stunned || _recovering)
			{
				NPC.SetTargetSpeed(0f);

				// Stun expiry moves to recovery, and recovery expiry marks the cycle complete so
				// the range check can start another.
				if (_stunned && Time.time > _lastTimeStunned + _stunLength)
				{
					_stunned = false;
					_recovering = true;
					NPC.Visual.Animator.SetTrigger("Reset");
					_lastTimeRecoveryStarted = Time.time;
				}

				if (_recovering && Time.time > _lastTimeRecoveryStarted + _recoveryLength)
				{
					_recovering = false;
					_spawnCompleted = true;
				}
				return;
			}

			if (!_spawning)
			{
				// Turns to face the target across the flat plane until the spawn happens.
				Vector3 targetOffset = _spawnTarget.transform.position - transform.position;
				targetOffset.y = 0f;
				NPC.transform.rotation = Quaternion.RotateTowards(NPC.transform.rotation, Quaternion.LookRotation(targetOffset, Vector3.up), 360f * Time.deltaTime);
			}

			if (!_alertingCompleted && Time.time > _lastTimeAlertStarted + _alertLength)
			{
				_alertingCompleted = true;
			}

			if (!_alertingCompleted)
			{
				return;
			}

			if (!_spawning && !_stunned)
			{
				NPC.Visual.Animator.SetTrigger("Attack");
				DoSpawn();
				_spawning = true;
				_lastTimeSpawningStarted = Time.time;
			}

			// Once the spawning time passes, the spawner stuns itself, ending the cycle.
			if (!_stunned && Time.time > _lastTimeSpawningStarted + _spawningTime)
			{
				DoStun();
			}
		}

		public void OnDrawGizmos()
		{
			Gizmos.color = Color.red;
			HelperFunctions.DrawGizmoWireCircle(transform.position, _spawnRange);
		}
	}
}
