/*
 * Runs a stationary enemy that smashes the player when they come within a flat range, or, as a
 * sneezer, fires a ring of projectiles on a timer. It then stays down and recovers back to idle.
 * Phase changes go through SetState, which stops the previous phase's coroutine and starts the
 * next. Event handlers either act at once (squish, stun, head launch) or only set the damage,
 * squish and knockback flags, which DoUpdate applies on its next call and then clears.
 * MakeHarmless opens a short window in which contact deals no damage.
 */
using Melbetix.Events;
namespace Melbetix.SuperLucky.Gameplay.Npc
{
  using Melbetix.SuperLucky.Interactions;
  using Melbetix.SuperLucky.Gameplay.Player;
  using Melbetix.SuperLucky.Gameplay.Character;
  using Melbetix.SuperLucky.Gameplay.Platforms;
  using UnityEngine;

  public class NpcStationarySmashController : NPCControllerElement
	{
		/// <summary>
		/// Normal cycle is Idle, then Attacking, then Recovering, then Idle again; a stun forces
		/// Idle from any phase.
		/// </summary>
		enum SmasherState
		{
			Idle,
			Attacking,
			Recovering,
		}

		[SerializeField]
		private float _smashRange = 10f;
		[SerializeField]
		private GameObject _headPrefab = null;
		[SerializeField]
		private Collider _headCollider = null;
		[SerializeField]
		private float _stunLength = 4f;
		[SerializeField]
		private float _attackDownDuration = 3f;
		[SerializeField]
		private float _attackDownDurationAfterSquish = 1f;
		[SerializeField]
		private float _attackDelay = 0.5f;
		[SerializeField]
		private float _attackInvulnerableDuration = 1f;
		[SerializeField]
		private float _recoverDuration = 1f;
		[SerializeField]
		private float _headFlyAwayHorizontalDistance = 6f;
		[SerializeField]
		private float _headFlyAwayVerticalDistance = 4f;
		[SerializeField]
		private float _stunHarmlessDuration = 0.2f;
		[SerializeField]
		private float _playerKnockbackDistance = 4f;
		[SerializeField]
		private float _playerKnockbackTeleportDistance = 1f;
		[SerializeField]
		private float _playerKnockbackHeight = 1f;
		[SerializeField]
		private bool _squishesPlayer = true;
		[SerializeField]
		private bool _immuneToSwipe;
		/// <summary>
		/// When true, attacks start on the sneeze timer whatever the player's distance, and no
		/// smash is performed.
		/// </summary>
		[SerializeField]
		private bool _isSneezer = false;
		[SerializeField]
		private GameObject _sneezePrefab = null;
		[SerializeField]
		private int _numSneezePrefabsToSpawn = 6;
		[SerializeField]
		private float _sneezeInterval = 3.8f;

		private CharacterHealth _health = null;
		private GameObject _smashTarget;
		private Coroutine _attackRoutine;
		private Coroutine _recoverRoutine;
		private bool _isAttacking;
		/// <summary>
		/// Records the health's starting invulnerability so the attack routines only clear
		/// invulnerability they set themselves; with no health component it is true, so _health is
		/// never touched.
		/// </summary>
		private bool _wasInvulnerable;
		/// <summary>
		/// True from the swing start to the end of the down time; DoUpdate starts no new attack and
		/// stops turning while it is set.
		/// </summary>
		private bool _beganSwing;
		private SmasherState _state;

		/// <summary>
		/// Time.time until which contact is harmless; IsHarmful compares against it.
		/// </summary>
		private float _harmlessTime = 0f;
		/// <summary>
		/// These three flags are set by the event handlers and consumed by DoUpdate.
		/// </summary>
		private bool _damagePlayer = false;
		private bool _trySquish = false;
		private bool _knockbackPlayer = false;
		private Vector3 _knockbackDirection;
		/// <summary>
		/// Reset to _attackDownDuration at every attack; a squish lowers it (3 to 1 by default),
		/// which only shortens this attack's down time if it lands before the down wait begins.
		/// </summary>
		private float _currentAttackDownDuration = 3f;
		private float _lastSneezeTime;
		/// <summary>
		/// Refreshed every update while the player is the smash target, so a squish can put the
		/// player back where they stood.
		/// </summary>
		private Vector3 _lastPlayerPosition;

		private void KnockbackPlayerForDamage(Vector3 direction)
		{
			_knockbackPlayer = true;
			_knockbackDirection = direction;
		}

		private void MakeHarmless()
		{
			// With Time.time 10 and the default 0.2, contact is harmful again only after 10.2;
			// pending damage and knockback are dropped, while _trySquish is cleared on the next
			// update anyway.
			_harmlessTime = Time.time + _stunHarmlessDuration;
			_damagePlayer = false;
			_knockbackPlayer = false;
		}

		private bool IsHarmful
		{
			get { return Time.time > _harmlessTime; }
		}

		void Start()
		{
			_health = GetComponent<CharacterHealth>();
			if (_health != null)
			{
				_wasInvulnerable = _health.Invulnerable;
			}
			else
			{
				_wasInvulnerable = true;
			}

			Events.RegisterEventHandler<NPCStateChangedEvent>(OnNPCStateChanged);
			Events.RegisterEventHandler<CollisionInteractionEvent>(OnPlayerCollision);
			Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);
			Events.RegisterEventHandler<BonkInteractionEvent>(OnBonkInteraction);
			Events.RegisterEventHandler<BurrowInteractionEvent>(OnBurrowAttack);
		}

		private void OnNPCStateChanged(NPCStateChangedEvent e)
		{
			// Reads the NPC's current state rather than the event contents, so any state change
			// while stunned replays the stun effects.
			if (NPC.State == NPCState.Stunned)
			{
				DoStunEffects();
			}
		}

		private void DoStunEffects()
		{
			NPC.Visual.Animator.SetTrigger("Wobble");
			SetState(SmasherState.Idle);
		}

		private void OnBonkInteraction(BonkInteractionEvent e)
		{
			// Passing no swipe makes Splode launch the head away from the player instead of
			// handing it to a swipe.
			Splode(null);
		}

		private void Splode(SwipeInteractionEvent swipe)
		{
			// Runs before the dying check so even a repeat hit on a dying NPC opens the harmless
			// window.
			MakeHarmless();

			if (NPC.State == NPCState.Dying)
			{
				return;
			}

			if (_headPrefab == null)
			{
				NPC.Die(DeathType.Swiped, DamageType.TailSwiped);
				return;
			}

			// Unit vector from the player to the NPC; the head is launched toward a point one unit
			// further along it.
			var toTail = (transform.position - PlayerController.Instance.transform.position).normalized;
			var head = Instantiate(_headPrefab, _headCollider.transform.position, _headCollider.transform.rotation);
			if (swipe != null)
			{
				// The new head takes the swipe, so it is the swipe's target instead of this dying
				// NPC.
				swipe.MarkAsTargeted(head);
				head.transform.SendEvent(swipe);
			}
			else
			{
				HelperFunctions.LaunchAt(head.transform, head.transform.position + toTail, false, 20);
			}

			NPC.Die(DeathType.Swiped, DamageType.TailSwiped);
		}

		/// <summary>
		/// Only flags the damage for DoUpdate; returns false and flags nothing while the player is
		/// burrowing.
		/// </summary>
		private bool MaybeDamagePlayer()
		{
			if (!PlayerController.Instance.IsBurrowing)
			{
				_damagePlayer = true;
				return true;
			}

			return false;
		}

		private void DoStun()
		{
			NPC.StunFor(_stunLength, false);
			MakeHarmless();

			PlayerController.Instance.Unsquish(this);
		}

		private void CancelAttack()
		{
			if (_attackRoutine != null)
			{
				StopCoroutine(_attackRoutine);
				_attackRoutine = null;
			}
			_beganSwing = false;
			_isAttacking = false;

			// Restores vulnerability only when it was false at Start, which also keeps a missing
			// _health from being dereferenced.
			if (!_wasInvulnerable)
			{
				_health.Invulnerable = false;
			}
		}

		private void OnBurrowAttack(BurrowInteractionEvent e)
		{
			if (!NPC.IsAlive)
			{
				return;
			}

			// Accepted before the immunity check, so an immune smasher still consumes the burrow
			// hit and only plays the bloop.
			e.Accept();
			MakeHarmless();

			if (_immuneToSwipe)
			{
				NPC.Visual.Animator.SetTrigger("Bloop");
				return;
			}

			// Bursting up while airborne squishes the NPC; from the ground it only stuns it.
			if (PlayerController.Instance.MoveState == PlayerMoveState.InAir)
			{
				Squish();
			}
			else
			{
				DoStun();
			}
		}

		private void Squish()
		{
			if (NPC.State == NPCState.Dying)
			{
				return;
			}

			MakeHarmless();

			NPC.Visual.TriggerSquish();
			// Die follows 0.3 seconds later, giving the squish visual time to play.
			NPC.BeginDying(DeathType.Squished);

			HelperFunctions.DelayAction(this, () =>
			{
				NPC.Die(DeathType.Squished, DamageType.Squished);
			}, 0.3f);
		}

		private void OnPlayerCollision(CollisionInteractionEvent e)
		{
			if (e.HitCollider == null)
			{
				return;
			}

			if (!NPC.IsAlive)
			{
				return;
			}

			var player = e.Player;
			if (player == null)
			{
				return;
			}

			// Head contact has two outcomes: hit from below during the harmful swing, the player
			// is damaged; otherwise an airborne or higher player squishes the NPC.
			if (e.HitCollider == _headCollider)
			{
				if (_isAttacking && IsHarmful && player.Position.y < _headCollider.transform.position.y)
				{
					if (MaybeDamagePlayer())
					{
						if (_squishesPlayer)
						{
							_trySquish = true;
						}

						// Knockback goes along the NPC's facing, which it turned toward the player
						// before the swing.
						KnockbackPlayerForDamage(transform.forward);
					}
					return;
				}

				if (player.MoveState == PlayerMoveState.InAir || player.Position.y > _headCollider.transform.position.y)
				{
					// Large NPCs are only squished when the player is really above the head; small
					// ones also when the player is merely airborne.
					if (NPC.IsLarge)
					{
						if (player.Position.y > _headCollider.transform.position.y)
						{
							Squish();
							PlayerController.Instance.BounceOffCreature();
						}
					}
					else
					{
						Squish();
						PlayerController.Instance.BounceOffCreature();
					}
				}

				return;
			}

			// Any collider other than the head counts as a stem.
			if (!PlayerController.Instance.IsBurrowing && IsHarmful)
			{
				if (GetAreStemsHarmful())
				{
					MaybeDamagePlayer();
					KnockbackPlayerForDamage(transform.forward);
				}
			}
		}

		/// <summary>
		/// Stems hurt during the harmful swing and while idle; they are safe during the alert
		/// delay, the down time and recovery.
		/// </summary>
		private bool GetAreStemsHarmful()
		{
			if (_isAttacking)
			{
				return true;
			}

			if (_state == SmasherState.Idle)
			{
				return true;
			}

			return false;
		}

		private void OnSwipeInteraction(SwipeInteractionEvent e)
		{
			if (!NPC.IsAlive || e.Player == null)
			{
				return;
			}

			e.Accept();

			// A swipe from a burrowing player opens the harmless window before any outcome.
			if (e.Player.IsBurrowing)
			{
				MakeHarmless();
			}

			if (e.Target == _headCollider)
			{
				if (_immuneToSwipe)
				{
					NPC.Visual.Animator.SetTrigger("Bloop");
				}
				else if (NPC.State == NPCState.Stunned)
				{
					Splode(e);
				}
				else
				{
					DoStun();
				}
			}
			else if (e.Target != null)
			{
				if (IsHarmful && GetAreStemsHarmful())
				{
					MaybeDamagePlayer();
				}
			}
		}

		private System.Collections.IEnumerator RecoverRoutine()
		{
			NPC.Visual.Animator.SetTrigger("Recover");
			yield return new WaitForSeconds(_recoverDuration);
			SetState(SmasherState.Idle);
		}

		/// <summary>
		/// Default timeline: alert, 0.5 s delay, swing harmful for 1 s, down for 3 s, then
		/// Recovering for 1 s before Idle.
		/// </summary>
		private System.Collections.IEnumerator AttackRoutine()
		{
			_currentAttackDownDuration = _attackDownDuration;
			NPC.Visual.Animator.SetTrigger("Alert");
			yield return new WaitForSeconds(_attackDelay);
			NPC.Visual.Animator.SetTrigger("Attack");
			_isAttacking = true;
			_beganSwing = true;
			if (!_wasInvulnerable)
			{
				_health.Invulnerable = true;
			}
			yield return new WaitForSeconds(_attackInvulnerableDuration);
			if (!_wasInvulnerable)
			{
				_health.Invulnerable = false;
			}
			_isAttacking = false;
			yield return new WaitForSeconds(_currentAttackDownDuration);
			_beganSwing = false;
			SetState(SmasherState.Recovering);
		}

		private System.Collections.IEnumerator SneezeAttackRoutine()
		{
			_currentAttackDownDuration = _attackDownDuration;
			NPC.Visual.Animator.SetTrigger("Alert");
			yield return new WaitForSeconds(_attackDelay);

			// Spreads N projectiles evenly around the up axis: with N = 6 the angles are 60, 120
			// and so on up to 360, so the last one flies along the NPC's facing; with N = 0 the
			// loop never runs.
			for (int i = 1; i <= _numSneezePrefabsToSpawn ; i++)
			{
				var snot = (Instantiate(_sneezePrefab, _headCollider.transform.position, Quaternion.identity)).GetComponent<MoveAlongLine>();
				snot.Direction = Quaternion.AngleAxis(360f / _numSneezePrefabsToSpawn * i, Vector3.up) * transform.forward;
			}
			// The sneeze interval is timed from here, after the alert delay and spawning.
			_lastSneezeTime = Time.time;
			_isAttacking = true;
			_beganSwing = true;

			if (!_wasInvulnerable)
			{
				_health.Invulnerable = true;
			}
			yield return new WaitForSeconds(_attackInvulnerableDuration);
			if (!_wasInvulnerable)
			{
				_health.Invulnerable = false;
			}
			_isAttacking = false;
			yield return new WaitForSeconds(_currentAttackDownDuration);
			_beganSwing = false;
			SetState(SmasherState.Recovering);
		}

		private void SetState(SmasherState state)
		{
			// Setting the current state again does nothing, so repeated attack requests don't
			// restart the routine.
			if (_state != state)
			{
				var oldState = _state;
				_state = state;

				if (oldState == SmasherState.Attacking)
				{
					CancelAttack();
				}
				else if (oldState == SmasherState.Recovering)
				{
					if (_recoverRoutine != null)
					{
						StopCoroutine(_recoverRoutine);
						_recoverRoutine = null;
					}
				}

				if (state == SmasherState.Idle)
				{
					// Entering Idle, by recovery or stun, releases the player if this smasher
					// squished them.
					PlayerController.Instance.Unsquish(this);
				}

				if (state == SmasherState.Attacking)
				{
					if (_isSneezer)
					{
						_attackRoutine = StartCoroutine(SneezeAttackRoutine());
					}
					else
					{
						_attackRoutine = StartCoroutine(AttackRoutine());
					}
				}
				else if (state == SmasherState.Recovering)
				{
					_recoverRoutine = StartCoroutine(RecoverRoutine());
				}
			}
		}

		/// <summary>
		/// Drops the vertical part, so range and facing are measured on the ground plane.
		/// </summary>
		private Vector3 GetSmashOffset(Vector3 target)
		{
			var offset = target - transform.position;
			offset.y = 0;
			return offset;
		}

		public override void DoUpdate(float deltaTime)
		{
			if (_damagePlayer)
			{
				// Grounding is sampled before the damage event is sent, since the event may change
				// how the player moves.
				bool isGrounded = PlayerController.Instance.MoveState == PlayerMoveState.Grounded;
				PlayerController.Instance.Events.SendEvent(new DamageInteractionEvent(this, DamageType.Body, 1, DeathType.None, default(Vector3), 0f, false, NPC.EnemyTypeValue));

				_damagePlayer = false;

				// A squish needs the player grounded, this smasher able to squish and a head hit
				// this update; it cancels the knockback and snaps the player back to the last
				// recorded position.
				if (isGrounded && _squishesPlayer && _trySquish)
				{
					_knockbackPlayer = false;
					PlayerController.Instance.Squish(this);
					_currentAttackDownDuration = _attackDownDurationAfterSquish;
					if (_smashTarget == PlayerController.Instance.gameObject)
					{
						PlayerController.Instance.transform.position = _lastPlayerPosition;
					}
				}

				if (_knockbackPlayer)
				{
					_knockbackPlayer = false;
					// Moves the player a short step first, then launches a ballistic jump from
					// there: with defaults and facing +Z, a 1 unit step, then a jump to 4 units
					// further along +Z and 1 up.
					PlayerController.Instance.MovePosition(PlayerController.Instance.transform.position + _knockbackDirection * _playerKnockbackTeleportDistance, true);
					Vector3 jumpDestination = PlayerController.Instance.transform.position + _knockbackDirection * _playerKnockbackDistance + Vector3.up * _playerKnockbackHeight;
					Vector3 jumpStart = PlayerController.Instance.transform.position;
					Vector3 jumpEnd = jumpDestination;
					Vector3 jumpVelocity = Melbetix.Unity.Physics.Ballistics.CalculateLaunchVelocity(jumpStart, jumpEnd, -Physics.gravity.y, 5f, 20f, true);

					PlayerController.Instance.ForceJumpWithVelocity(jumpVelocity, PlayerJumpType.Knockback);
				}
			}

			// Cleared every update, so a squish request only counts with the damage flagged
			// alongside it.
			_trySquish = false;

			if (_smashTarget != null && _smashTarget == PlayerController.Instance.gameObject)
			{
				_lastPlayerPosition = _smashTarget.transform.position;
				
			}

			if (_beganSwing || NPC.State == NPCState.Stunned || _state == SmasherState.Recovering)
			{
				return;
			}

			// A normal smasher attacks from Idle when the squared flat distance is under the
			// squared range (under 100 for range 10); a sneezer attacks whenever the interval has
			// passed.
			if (((_state == SmasherState.Idle && !_isSneezer && GetSmashOffset(PlayerController.Instance.transform.position).sqrMagnitude < _smashRange * _smashRange) || (_isSneezer && Time.time - _lastSneezeTime > _sneezeInterval)))
			{
				_smashTarget = PlayerController.Instance.gameObject;
				SetState(SmasherState.Attacking);
			}

			// Turns toward the target at up to 360 degrees per second, which only happens during
			// the alert delay because _beganSwing stops the update earlier afterwards.
			if (_smashTarget != null && _state == SmasherState.Attacking)
			{
				Vector3 smashOffset = GetSmashOffset(_smashTarget.transform.position);
				NPC.transform.rotation = Quaternion.RotateTowards(NPC.transform.rotation, Quaternion.LookRotation(smashOffset, Vector3.up), 360f * Time.deltaTime);
			}
		}

		public void OnDrawGizmos()
		{
			Gizmos.color = Color.red;
			HelperFunctions.DrawGizmoWireCircle(transform.position, _smashRange);
		}
	}
}
