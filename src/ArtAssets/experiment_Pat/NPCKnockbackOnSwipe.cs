using UnityEngine;
using System;

using Melbetix.SuperLucky.Gameplay.Player;

/// <summary>
/// Script for stunning and knocking an npc after it has been swiped. Must be attached to an NPC.
/// </summary>

[Obsolete("Use NpcKnockbackResponse instead")]
[AddComponentMenu("")] // Hide in menu.
public class NPCKnockbackOnSwipe : NPCModifier
{
	/// <summary>
	/// Duration the NPC will be stunned for after they are swiped.
	/// </summary>
	public float StunDuration = 2f;
	
	/// <summary>
	/// Distance the NPC will be knocked when they are swiped.
	/// </summary>
	public float KnockbackDistance = 4f;
	
	/// <summary>
	/// Minimum speed the NPC will be knocked back as when they are swiped.
	/// </summary>
	public float MinimumKnockbackSpeed = 16f;

	private void OnTailSwipe(PlayerCollisionEvent e)
	{
		if (!enabled)
			return;

		if(e.CollisionType != PlayerCollisionType.TailSwipe)
		{
			return;
		}
		
		NPC.StunFor(StunDuration);
		
		Vector3 direction = transform.position - e.Controller.transform.position;
		direction.y = 0;
		direction.Normalize();
		
		direction *= KnockbackDistance;
		
		HelperFunctions.LaunchAt(NPC, transform.position + direction, true, MinimumKnockbackSpeed);
	}	

	private void Start()
	{
		Events.RegisterEventHandler<PlayerCollisionEvent>(OnTailSwipe);
	}
}
