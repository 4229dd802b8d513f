/*
 * Makes a platform shake and then drop when the player first touches it. During the rumble, every
 * RumbleOffsetInterval the rigidbody picks a new random target around its start position and eases
 * toward it. When the rumble time runs out, the target becomes a point FallDistance below the
 * start. The body then accelerates down to that point, with its speed capped at FallSpeed. On
 * reaching the point it plays the land effect and sound, and all movement stops.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Audio;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class RumbleAndFallOnPlayerHit : TriggerOnPlayerCollision
{
	public GameObject RumbleEffectInstance;

	public float RumbleRadius = 0.2f;
	public float RumbleOffsetInterval = 0.1f;
	public float RumbleLerpSpeed = 10f;
	public float RumbleDuration = 1f;

	public float FallSpeed = -10f;
	public float FallAcceleration = -10f;
	public float FallDistance = 30f;

	public string RumbleEffect = "StonePlatform_Rumble_StartFall";
	public string FallEffect = "StonePlatform_Rumble_Falling";
	public string LandEffect = "StonePlatform_Rumble_EndFall";

	public string FallSound = "StonePlatform_Rumble_Fall";
	public string LandSound = "RockPlatform_Land_Impact";

	private float _rumbleRemaining;
	private float _rumbleIntervalRemaining;
	private bool _triggered;
	private bool _reachedPeak;
	private Vector3 _rumblePosition;
	private Vector3 _velocity;
	private Vector3 _initialPosition;

	private void Start()
	{
		_initialPosition = transform.position;
	}

	private void FixedUpdate()
	{
		if (_triggered && !_reachedPeak)
		{
			if (_rumbleRemaining > 0f)
			{
				_rumbleRemaining -= Time.deltaTime;
				_rumbleIntervalRemaining -= Time.deltaTime;
				if (_rumbleIntervalRemaining <= 0f)
				{
					_rumbleIntervalRemaining = RumbleOffsetInterval;
					// Offsets are taken from the start position, not the current one, so the
					// shaking stays within RumbleRadius and does not drift.
					_rumblePosition = _initialPosition + Random.onUnitSphere * RumbleRadius;
				}
				GetComponent<Rigidbody>().MovePosition(Vector3.Lerp(GetComponent<Rigidbody>().position, _rumblePosition, RumbleLerpSpeed * Time.deltaTime));

				if (_rumbleRemaining <= 0f)
				{
					EffectUtil.PlayEffect(this, FallEffect);
					_rumblePosition = _initialPosition + Vector3.down * FallDistance;
				}
			}
			else
			{
				_velocity.y += FallAcceleration * Time.deltaTime;
				// FallSpeed is negative, so Max caps the downward speed; with the defaults and a
				// 0.02 s step, velocity drops 0.2 per step and reaches the -10 cap after one
				// second.
				_velocity.y = Mathf.Max(_velocity.y, FallSpeed);
				
				Vector3 destination = GetComponent<Rigidbody>().position + _velocity * Time.deltaTime;
				
				if (destination.y < _rumblePosition.y)
				{
					destination.y = _rumblePosition.y;
					if (!_reachedPeak)
					{
						_reachedPeak = true;
						EffectUtil.PlayEffect(this, LandEffect);
						MelbetixAudio.PostEventAt(LandSound, transform.position);
					}
				}

				GetComponent<Rigidbody>().MovePosition(destination);
			}
		}
	}

	protected override void OnPlayerEnter(PlayerController player)
	{
		if (!_triggered)
		{
			_triggered = true;
			_rumbleRemaining = RumbleDuration;
			if (RumbleEffectInstance != null)
			{
				RumbleEffectInstance.gameObject.SetActive(true);
			}
			EffectUtil.PlayEffect(this, RumbleEffect);
			MelbetixAudio.PostEventAt(FallSound, transform.position);
		}
	}

	private void OnDrawGizmos()
	{
		Vector3 end = _triggered && _rumbleRemaining <= 0f ? _rumblePosition : transform.position + Vector3.down * FallDistance;
		Gizmos.color = Color.red;
		Gizmos.DrawLine(transform.position, end);
	}
}
