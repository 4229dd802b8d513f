/*
 * Reacts to the first tail swipe on this element. It fires an animator trigger, slides the object
 * by MovementOnDamage, plays the damage effect and sound, and schedules its own destruction after
 * DestroyDuration. It optionally turns off colliders and spawns prefabs one at a time over
 * SpawnDuration.
 */
using UnityEngine;
using System.Collections;
using Melbetix.SuperLucky.Gameplay;
using Melbetix.Events;
using Melbetix.SuperLucky.Gameplay.Player;

public class TriggerAnimationAndDestroySelfOnTailSwipe : Element
{
	public Animator Animator;

	public string AnimationTrigger;

	public Transform SpawnAnchor;
	public float DestroyDuration = 3f;
	private bool _triggered;

	public string TriggerSound;
	public string DamageEffect;
	public string DamageSound;

	public Vector3 MovementOnDamage = Vector3.down*10f;

	private bool _hasTriggeredSound;
	
	public string PrefabToSpawn = "Collectable/PhysicalShimmer";
	public int SpawnCount = 10;
	public float SpawnDuration = 2f;
	public float SpawnRadius = 3f;
	public float LaunchRadius = 6f;
	public float MinimumLaunchSpeed = 10f;

	public bool TurnOffColliders = true;

	System.Collections.IEnumerator SpawnCollectables()
	{
		if(SpawnAnchor == null)
			SpawnAnchor = transform;	
		// With defaults, 2s / 10 spawns gives one spawn every 0.2s, finishing near 2s, before the
		// 3s destroy stops the coroutine.
		float delay = SpawnDuration/SpawnCount;
		for(int i=0; i<SpawnCount; i++)
		{
			EffectUtil.ExplodePrefabFromArea(PrefabToSpawn, 1, SpawnAnchor.position, SpawnRadius, LaunchRadius, true, MinimumLaunchSpeed,-1);
			yield return new WaitForSeconds(delay);
		}
	}

	void OnPlayerCollision(PlayerCollisionEvent e)
	{
		// _triggered makes the reaction one-shot, and only a TailSwipe collision counts.
		if(!_triggered)
		if(e.CollisionType == PlayerCollisionType.TailSwipe)
		{
			_triggered = true;
			if(!string.IsNullOrEmpty(AnimationTrigger))
			{
				// The Animator is looked up in the children only when none was assigned.
				if(Animator == null)
				{
					Animator = GetComponentInChildren<Animator>();
				}
				if(Animator != null)
				{
					Animator.SetTrigger(AnimationTrigger);
				}
			}
			if (MovementOnDamage.sqrMagnitude > 0)
			{
				// The relative move ends 0.1s before the object is destroyed, so it completes
				// before removal.
				Go.to(transform, DestroyDuration - .1f, new GoTweenConfig().position(MovementOnDamage, true).setEaseType(GoEaseType.Linear));
			}
			EffectUtil.PlayEffect(this, DamageEffect);

			if(!string.IsNullOrEmpty(DamageSound))
				Melbetix.Unity.Audio.MelbetixAudio.PostEventAt(DamageSound, SpawnAnchor != null ? SpawnAnchor.position : transform.position);
			
			Destroy(gameObject, DestroyDuration); //Particle must allow for deceleration of spawned items
			if(TurnOffColliders)
				HelperFunctions.ToggleAllColliders(transform, false, true, false);

			StartCoroutine(SpawnCollectables());
		}
	}
	
	void Start()
	{
		Events.RegisterEventHandler<PlayerCollisionEvent>(OnPlayerCollision);
	}
}
