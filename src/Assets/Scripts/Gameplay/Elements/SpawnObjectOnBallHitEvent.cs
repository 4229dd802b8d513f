/*
 * On a ball hit, spawns from the inherited prefab list at the hit position when no Primer is set
 * or it is primed, then plays HitSound if set.
 */
using UnityEngine;
using Melbetix.Events;
using Melbetix.Unity.Audio;

public class SpawnObjectOnBallHitEvent : PrefabListSpawner
{
	public PrimeOnBallHitEvent Primer;
	public string HitSound;

	private void OnBallHit(BallHitEvent e)
	{
		if (Primer == null || Primer.Primed)
		{
			SpawnSomething(e.Position);
			if (!string.IsNullOrEmpty(HitSound))
			{
				MelbetixAudio.PostEventAttached(HitSound, transform);
			}
		}
	}

	private void Start()
	{
		this.RegisterEventHandler<BallHitEvent>(OnBallHit);
	}
}
