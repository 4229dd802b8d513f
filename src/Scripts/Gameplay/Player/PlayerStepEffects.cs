/*
 * Plays sounds and visual effects for the player's footsteps, hand steps, landings, jumps and
 * climbs, chosen by effect type and by the surface material under the controller. In Start, the
 * inspector pairs are indexed into a two-level dictionary. TriggerEffect looks up the type and
 * then the material, and fires the match at a given transform. Step and hand-step events are only
 * queued and run in the next FixedUpdate, where CanStep or CanHandStep gate them on cooldowns,
 * time since landing, ground contact and speed. A landing records its time to hold off steps
 * briefly, while a jump always plays.
 */
using System;
using System.Collections.Generic;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Audio;
using UnityEngine;

public class PlayerStepEffects : MonoBehaviour
{
	public enum PlayerEffectType
	{
		Step,
		Land,
		Jump,
		Climb,
		RunStep,
		HandStep,
		Scuff
	}

	[Serializable]
	public class SoundEffectPair
	{
		public string Sound;
		public string Effect;
		public PlayerEffectType EffectType;
		public SurfaceMaterialType MaterialType;

		public void Trigger(Transform origin)
		{
			if (null != origin)
			{
				if (!string.IsNullOrEmpty(Sound))
				{
					MelbetixAudio.PostEventAt(Sound, origin.transform.position);
				}
				if (!string.IsNullOrEmpty(Effect))
				{
					EffectUtil.PlayEffect(origin, Effect, false, false);
				}
			}
		}
	}

	/// <summary>
	/// Cooldowns in seconds, compared against Time.time.
	/// </summary>
	public const float MinDelayBetweenLandAndStep = 0.05f;
	public const float MinDelayBetweenStepSounds = 0.05f;
	public const float MinDelayBetweenNonAlternatingStepSounds = 0.15f;

	/// <summary>
	/// Each is squared before it is compared with a squared magnitude, so these values are plain
	/// speeds.
	/// </summary>
	public const float MinSpeedForStepSounds = 0.1f;
	public const float MinSpeedForClimbSounds = 0.25f;

	public Transform OriginTransform;

	public Transform LeftFootTransform;
	public Transform RightFootTransform;
	public Transform LeftHandTransform;
	public Transform RightHandTransform;

	public List<SoundEffectPair> SoundEffectPairs = new List<SoundEffectPair>();

	/// <summary>
	/// Keyed by effect type, then by surface material, and filled from SoundEffectPairs by
	/// RebuildSoundEffectDictionary.
	/// </summary>
	private Dictionary<PlayerEffectType, Dictionary<SurfaceMaterialType, SoundEffectPair>> _soundEffects =
			new Dictionary<PlayerEffectType, Dictionary<SurfaceMaterialType, SoundEffectPair>>();

	private PlayerController _controller;
	public PlayerController Controller
	{
		get
		{
			if (null == _controller)
			{
				// Found lazily by searching this object and upward, then cached. If none is found
				// it stays null and the search repeats on every access.
				_controller = HelperFunctions.FindComponentUpwards<PlayerController>(this);
			}
			return _controller;
		}
	}

	public bool CanPlayGroundSounds
	{
		get
		{
			return null != Controller && Controller.TouchingGround;
		}
	}


	private float _lastLand;

	private float _nextStep;
	private float _nextNonAlternatingStep;
	private bool _lastStepLeft;

	private float _nextHandStep;
	private float _nextNonAlternatingHandStep;
	private bool _lastHandStepLeft;

	public bool CanStep(bool isLeft)
	{
		// Switching feet uses the short cooldown, and the same foot twice must wait the longer
		// one. Example: a right step at t=1.00 sets _nextStep to 1.05 and _nextNonAlternatingStep
		// to 1.15. A left step then passes from 1.05, but another right step only from 1.15.
		if (isLeft != _lastStepLeft)
		{
			if (Time.time < _nextStep)
				return false;
		}
		else
		{
			if (Time.time < _nextNonAlternatingStep)
				return false;
		}
		if (Time.time < (_lastLand + MinDelayBetweenLandAndStep))
			return false;
		if (!CanPlayGroundSounds)
			return false;
		if (Controller.LocalVelocity.sqrMagnitude < (MinSpeedForStepSounds * MinSpeedForStepSounds))
			return false;

		return true;
	}

	public bool CanHandStep(bool isLeft)
	{
		if (isLeft != _lastHandStepLeft)
		{
			if (Time.time < _nextHandStep)
				return false;
		}
		else
		{
			if (Time.time < _nextNonAlternatingHandStep)
				return false;
		}
		if (Time.time < (_lastLand + MinDelayBetweenLandAndStep))
			return false;
		if (!CanPlayGroundSounds)
			return false;
		if (Controller.LocalVelocity.sqrMagnitude < (MinSpeedForStepSounds * MinSpeedForStepSounds))
			return false;

		return true;
	}

	public bool CanClimb
	{
		get
		{
			if (Time.time < (_lastLand + MinDelayBetweenLandAndStep))
				return false;
			// This uses raw input instead of velocity and, unlike steps, does not require ground
			// contact.
			if (Controller.Input.RawInput.sqrMagnitude < (MinSpeedForClimbSounds * MinSpeedForClimbSounds))
				return false;

			return true;
		}
	}

	/// <summary>
	/// When two pairs share a type and material, the later one in the list overwrites the earlier
	/// one.
	/// </summary>
	public void RebuildSoundEffectDictionary()
	{
		_soundEffects.Clear();
		for (int i = 0; i < SoundEffectPairs.Count; ++i)
		{
			var pair = SoundEffectPairs[i];
			Dictionary<SurfaceMaterialType, SoundEffectPair> dic;
			if (!_soundEffects.TryGetValue(pair.EffectType, out dic))
			{
				dic = new Dictionary<SurfaceMaterialType, SoundEffectPair>();
				_soundEffects[pair.EffectType] = dic;
			}
			dic[pair.MaterialType] = pair;
		}
	}

	private void Start()
	{
		RebuildSoundEffectDictionary();
	}

	void FixedUpdate()
	{
		// Runs and removes every queued step callback, in the order they were queued.
		while (_waitingActions.Count > 0)
		{
			var task = _waitingActions.Dequeue();
			task();
		}
	}

	public void TriggerEffect(PlayerEffectType type, Transform origin)
	{
		if (type == PlayerEffectType.Step ||
			type == PlayerEffectType.RunStep)
		{
			// Cooldowns are set before the lookup, so a step with no matching sound still starts
			// its cooldown.
			_nextStep = Time.time + MinDelayBetweenStepSounds;
			_nextNonAlternatingStep = Time.time + MinDelayBetweenNonAlternatingStepSounds;
		}
		else if (type == PlayerEffectType.HandStep)
		{
			_nextHandStep = Time.time + MinDelayBetweenStepSounds;
			_nextNonAlternatingHandStep = Time.time + MinDelayBetweenNonAlternatingStepSounds;
		}

		if (null != Controller)
		{
			var surfaceSettings = Controller.GroundTracker.SurfaceInfo;
			Dictionary<SurfaceMaterialType, SoundEffectPair> material;
			// If there is no entry for the type or the material, nothing plays.
			_soundEffects.TryGetValue(type, out material);
			if (null != material)
			{
				SoundEffectPair sfx;
				material.TryGetValue(surfaceSettings.MaterialType, out sfx);
				if (null != sfx)
				{
					sfx.Trigger(origin);
				}
			}
		}
	}

	private Queue<Action> _waitingActions = new Queue<Action>();

	private void ReallyStepLeft()
	{
		if (CanStep(true))
		{
			TriggerEffect(PlayerEffectType.Step, LeftFootTransform);
			// The side is recorded only when the step passes its checks, so a rejected step does
			// not change which cooldown the next step uses.
			_lastStepLeft = true;
		}
	}

	private void ReallyStepRight()
	{
		if (CanStep(false))
		{
			TriggerEffect(PlayerEffectType.Step, RightFootTransform);
			_lastStepLeft = false;
		}
	}

	private void ReallyRunStepLeft()
	{
		if (CanStep(true))
		{
			TriggerEffect(PlayerEffectType.RunStep, LeftFootTransform);
			_lastStepLeft = true;
		}
	}

	private void ReallyRunStepRight()
	{
		if (CanStep(false))
		{
			TriggerEffect(PlayerEffectType.RunStep, RightFootTransform);
			_lastStepLeft = false;
		}
	}

	private void ReallyHandStepLeft()
	{
		if (CanHandStep(true))
		{
			TriggerEffect(PlayerEffectType.HandStep, LeftHandTransform);
			_lastHandStepLeft = true;
		}
	}

	private void ReallyHandStepRight()
	{
		if (CanHandStep(false))
		{
			TriggerEffect(PlayerEffectType.HandStep, RightHandTransform);
			_lastHandStepLeft = false;
		}
	}

	/// <summary>
	/// This only enqueues; the check and the effect happen in the next FixedUpdate.
	/// </summary>
	public void StepLeftEvent()
	{
		_waitingActions.Enqueue(ReallyStepLeft);
	}

	public void StepRightEvent()
	{
		_waitingActions.Enqueue(ReallyStepRight);
	}

	public void RunStepLeftEvent()
	{
		_waitingActions.Enqueue(ReallyRunStepLeft);
	}

	public void RunStepRightEvent()
	{
		_waitingActions.Enqueue(ReallyRunStepRight);
	}

	public void HandStepLeftEvent()
	{
		_waitingActions.Enqueue(ReallyHandStepLeft);
	}

	public void HandStepRightEvent()
	{
		_waitingActions.Enqueue(ReallyHandStepRight);
	}

	/// <summary>
	/// A landing runs at once rather than being queued. Its time blocks steps, hand steps and
	/// climbs for MinDelayBetweenLandAndStep.
	/// </summary>
	public void LandEvent()
	{
		if (CanPlayGroundSounds)
		{
			_lastLand = Time.time;
			TriggerEffect(PlayerEffectType.Land, OriginTransform);
		}
	}

	public void ClimbEvent()
	{
		if (CanClimb)
		{
			TriggerEffect(PlayerEffectType.Climb, OriginTransform);
		}
	}

	public void JumpEvent()
	{
		// A jump has no gating: no ground, cooldown or speed check.
		TriggerEffect(PlayerEffectType.Jump, OriginTransform);
	}
}
