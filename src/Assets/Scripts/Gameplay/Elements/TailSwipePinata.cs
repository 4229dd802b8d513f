/*
 * Launches a burst of prefabs from SpawnAnchor, or from this object, when a ball hit or a
 * tail-swipe collision reaches this element. CurrentIndex picks the ToSpray entry and advances
 * after each spray. Once past the last entry, further hits do nothing, and -1 turns spraying off.
 * RequiredMode, when set and a mode is active, limits spraying to that game mode.
 */
using UnityEngine;
using System.Collections.Generic;
using Melbetix.SuperLucky.Global;

public class TailSwipePinata : Element
{
	[System.Serializable]
	public class SprayObjects
	{
		[Tooltip("Prefab to launch")]
		public GameObject Prefab;
		[Tooltip("How many to launch")]
		public int Count;
		[Tooltip("How long it takes to launch all of these")]
		public float SprayDuration;
		[Tooltip("How far away from SpawnAnchor to create the objects")]
		public float SpawnRadius;
		[Tooltip("How far away from SpawnAnchor to launch things")]
		public float LaunchRadius;
		[Tooltip("Objects launched must at least go this speed, regardless of distance")]
		public float MinimumSpeed;
		[Tooltip("The sound effect to play when spray is triggered")]
		public string Sfx;
	}

	public string SwipeEffect;

	[Tooltip("Debug for current index. Set to -1 to disable.")]
	public int CurrentIndex = 0;

	public Transform SpawnAnchor;

	[Tooltip("Game mode required to enable spraying.  Set to nothing to allow spraying in all modes.")]
	public string RequiredMode;

	[Tooltip("List spray settings")]
	public List<SprayObjects> ToSpray = new List<SprayObjects>();

	[Tooltip("How far below SpawnAnchor that things can fall. If they don't have a surface above this fall distance, they'll launch closer to SpawnAnchor.")]
	public float MaximumFallDistance = 4f;
	
	private void DoSpray()
	{
		if (CurrentIndex < 0 || CurrentIndex >= ToSpray.Count)
		{
			return;
		}

		//If we have a required mode and the active mode isn't it, then abort.
		if (Game.ActiveMode != null && !string.IsNullOrEmpty(RequiredMode) && Game.ActiveMode != Game.Instance.GetMode(RequiredMode))
		{
			return;
		}

		// Reaching here means no mode is active, RequiredMode is empty, or the active mode matches
		// it.
		SprayObjects toSpray = ToSpray[CurrentIndex];
		if (toSpray.Prefab != null && toSpray.Count > 0)
		{
			Vector3 seed = SpawnAnchor != null ? SpawnAnchor.position : transform.position;
			EffectUtil.ExplodePrefabFromAreaOverTime(toSpray.Prefab, toSpray.Count, seed, toSpray.SpawnRadius, toSpray.LaunchRadius, toSpray.SprayDuration, true, toSpray.MinimumSpeed, MaximumFallDistance);
			if (!string.IsNullOrEmpty(toSpray.Sfx))
			{
				EffectUtil.PlayEffect(transform, toSpray.Sfx, true);
			}
		}
		// The index advances even when the entry has no prefab or a zero count, so such an entry
		// is used up by one hit.
		CurrentIndex++;
	}

	private void OnBallHit(BallHitEvent e)
	{
		DoSpray();
	}

	private void OnTailSwipe(Melbetix.SuperLucky.Gameplay.Player.PlayerCollisionEvent e)
	{
		if (e.CollisionType == Melbetix.SuperLucky.Gameplay.Player.PlayerCollisionType.TailSwipe)
		{
			DoSpray();
		}
	}

	private void Start()
	{
		Events.RegisterEventHandler<BallHitEvent>(OnBallHit);
		Events.RegisterEventHandler<Melbetix.SuperLucky.Gameplay.Player.PlayerCollisionEvent>(OnTailSwipe);
	}
}
