/*
 * Spawns a projectile from this object toward the player's aim point on each companion fire event,
 * subject to a cooldown.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.ProjectileSystem;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Npc.Companion
{

public class FireAtPlayerProvidedTarget : NPCModifier
{
	public Projectile ProjectileType;

	public float Cooldown = 1f;

	/// <summary>
	/// A negative value means no shot yet, so the first fire is never blocked.
	/// </summary>
	private float _lastSpawn = -1f;

	private void Start()
	{
		PlayerController.Instance.Events.RegisterEventHandler<PlayerCompanionFireEvent>(OnFireEvent);
	}

	private void OnFireEvent(PlayerCompanionFireEvent e)
	{
		SpawnProjectile(e.PlayerAimTarget);
	}

	private void SpawnProjectile(Vector3 targetPosition)
	{
		// Example: with a cooldown of 1 and a last shot at 5.0, a fire at 5.6 is skipped and one
		// at 6.0 spawns.
		if (ProjectileType != null && (!(_lastSpawn >= 0f) || !(Time.time - _lastSpawn < Cooldown)))
		{
			Vector3 forward = targetPosition - base.transform.position;
			Quaternion rotation = Quaternion.LookRotation(forward.normalized);
			// Spawned one unit along the aim direction, ahead of this object.
			Projectile projectile = Object.Instantiate(ProjectileType, base.transform.position + forward.normalized, rotation);
			_lastSpawn = Time.time;
		}
	}

	private void OnDrawGizmos()
	{
	}
}
}
