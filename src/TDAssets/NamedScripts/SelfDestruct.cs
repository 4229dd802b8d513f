/*
 * Destroys this object after Delay: it can shrink the object over ScaleOutDuration and stop
 * particle emission ParticleLifetime before the end. At the end it triggers "Squish", plays
 * SelfDestructEffect and can spawn a reward facing the player. Start schedules all steps through
 * StaticCoroutine and then disables the component.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public class SelfDestruct : MonoBehaviour
{
	[SerializeField]
	private bool _shouldSpawnRewardOnDestruct;

	[SerializeField]
	private GameObject _reward;

	public string SelfDestructEffect;

	public float Delay = 0.35f;

	public float ParticleLifetime = 1f;

	public bool StopSpawningParticles = true;

	public bool ScaleOut = true;

	public float ScaleOutDuration = 0.35f;

	private GoTween _tween;

	private void DoScaleOut()
	{
		// The `this != null` checks skip delayed steps once Unity has already destroyed this
		// object.
		if (this != null)
		{
			_tween = Go.to(base.transform, ScaleOutDuration, new GoTweenConfig().scale(0.01f, false));
		}
	}

	private void DoEmitStop()
	{
		if (this != null)
		{
			ParticleSystem particles = GetComponentInChildren<ParticleSystem>();
			if (particles != null)
			{
				ParticleSystem.EmissionModule emission = particles.emission;
				emission.enabled = false;
			}
		}
	}

	private void DoDestruct()
	{
		if (this != null)
		{
			Animator animator = GetComponentInChildren<Animator>();
			if (animator != null)
			{
				animator.SetTrigger("Squish");
			}
			EffectUtil.PlayEffect(this, SelfDestructEffect, false, false);
			if (_shouldSpawnRewardOnDestruct && _reward != null)
			{
				Vector3 toPlayer = PlayerController.Instance.transform.position - base.transform.position;
				// Flattening the direction keeps the reward upright, turned only horizontally
				// toward the player.
				toPlayer.y = 0f;
				Object.Instantiate(_reward, base.transform.position, Quaternion.LookRotation(toPlayer, Vector3.up));
			}
			// The scale tween is removed before destruction so it no longer drives this transform.
			Go.removeTween(_tween);
			Object.Destroy(base.gameObject);
		}
	}

	private void OnDisable()
	{
		if (_tween != null)
		{
			Go.removeTween(_tween);
		}
	}

	private void Start()
	{
		StaticCoroutine.Do(DoDestruct, Delay);
		base.enabled = false;
		if (ScaleOut)
		{
			// Both offsets count back from Delay; with defaults, scaling starts at 0.35 - 0.35 = 0
			// s and the emission stop offset is 0.35 - 1 = -0.65 s.
			StaticCoroutine.Do(DoScaleOut, Delay - ScaleOutDuration);
		}
		if (StopSpawningParticles)
		{
			StaticCoroutine.Do(DoEmitStop, Delay - ParticleLifetime);
		}
	}
}
