using UnityEngine;
using System;

using Melbetix.SuperLucky.Audio;
using Melbetix.SuperLucky.Gameplay;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;
using Melbetix.Unity.Physics;

/// <summary>
/// Must be attached to an <see cref="NPC" />. Requires two successful hits to kill npc. Handles
/// the logic for when the npc's defense should break, changes the NPC to stunned when the defense
/// breaks, and causes him to take damage when he's stunned and attacked again.
/// </summary>

[Obsolete("Use NpcEnableDisableDamageResponse for Hit Points part enabling and disabling")]
[AddComponentMenu("")] // Hide in menu.
public class NPCDoubleTapModifier : NPCModifier
{
	/// <summary>
	/// Refernce in scene of NPCs helmet. Can leave as null and approiate code will handle it.
	/// </summary>
	public GameObject Helmet;

	/// <summary>
	/// Effect played when helmet is broken.
	/// </summary>
	public string HelmetBreakEffect;

	/// <summary>
	/// Effect played when an attack is blocked when OnlyDiesToStomp is true. The default effect in the
	/// NPCs AttackEffects component is recommended.
	/// </summary>
	[Tooltip("Played when a squish attempt is made, but the npc is only vulnerable to stomping.")]
	public string SquishFailedBecauseNotStompEffect;

	/// <summary>
	/// Animation trigger played when an attack is blocked when OnlyDiesToStomp is true. The default animation trigger in the
	/// NPCs Animation component is recommended. It is disabled when trigger is null or Empty.
	/// </summary>
	public string SquishFailedAnimTrigger;

	/// <summary>
	/// If true, npc will launch from the player when the npcs helmet breaks.
	/// </summary>
	public bool LaunchOnHelmetBreak;

	/// <summary>
	/// If true, npc can only be killed by the player stomping the NPC. If the NPC is vulnerable to 
	/// stomp however, squishing the npc will still break their defense.
	/// </summary>
	public bool OnlyDiesToStomp;

	/// <summary>
	/// Offset the rotation of the npc to decide where the player should be knocked to when jumping off of the npc.
	/// This will make pad jump in different directions when npc squishing is not successful.
	/// </summary>
	public Vector3 PlayerKnockbackOffset;

	private float _helmetBreakTime;
	
	/// <summary>
	/// How long the npc will be invulnerable to squishes after their helmet is broken, but they
	/// have not been stunned step. This gives time for other inputed attacks to make it through, as
	/// sometimes there is a frame or two where the helmet does not exist, but the npc has still not
	/// registered that they are stunned and penetrate.
	/// </summary>
	public float _squishInvulnerableTime = 0.15f;
	
	/// <summary>
	/// Minimum launch spped the NPC will be launched at when the helmet is broken if LaunchOnHelmetBreak is true.
	/// </summary>
	public float MinimumLaunchSpeed = 10f;

	/// <summary>
	/// How far away from the player the NPC should be launched when their helmet is broken
	/// if LaunchOnHelmetBreak is true.
	/// </summary>
	public float LaunchDistanceOnHelmetBreak = 3f;

	/// <summary>
	/// How long the NPC will remain stunned if the helmet is broken without a stun as input
	/// to the component and LaunchOnHelmetBreak is true.
	/// </summary>
	public float StunDuration = 0.25f;

	private bool BreakDefense()
	{
		if (Helmet == null)
		{
			return false;
		}

		EffectUtil.PlayEffect(Helmet.transform, HelmetBreakEffect, false, false);

		NPCElement helmetElement = Helmet.GetComponent<NPCElement>();

		if (helmetElement != null)
		{
			Vector3 direction = helmetElement.transform.position - PlayerController.Instance.transform.position;
			direction.y = 0f;

			if (direction.sqrMagnitude < 0.1f)
			{
				direction = -helmetElement.transform.forward;
			}
			else
			{
				direction.Normalize();
			}

			ProjectilePunch.PunchNPC(this, helmetElement, direction, true, 1f);
			Helmet.transform.parent = null;
		}
		else
		{
			GameObject.Destroy(Helmet);
		}

		Helmet = null;

		_helmetBreakTime = Time.time;

		if (LaunchOnHelmetBreak)
		{
			NPC.KnockedBack = true;
			Vector3 awayFromPlayerPoint = transform.position - transform.forward * LaunchDistanceOnHelmetBreak;
			HelperFunctions.LaunchAt(transform, awayFromPlayerPoint, true, MinimumLaunchSpeed);
		}

		return true;
	}

	private void OnStateChanged(NPCStateChangedEvent e)
	{
		NPC.MostlyHarmless = e.NPC.State == NPCState.Stunned;

		if (e.NPC.State == NPCState.Stunned)
		{
			BreakDefense();
		}
	}

	private void TakeDamage()
	{
		BreakDefense();

		if (NPC.IsAlive && NPC.Target == null && PlayerController.Instance != null)
		{
			NPC.Target = PlayerController.Instance.gameObject;
		}
	}

	private void OnDamage(DamageInteractionEvent e)
	{
		TakeDamage();
	}

	/// <summary>
	/// Handles squishing the npc, including breaking the helmet off of the NPC, and making sure the
	/// npc does not take damage when it is only squished.
	/// </summary>
	private void OnSquishAttempt(NPCSquishAttemptEvent e)
	{
		e.Disable();

		bool invulnerable = false;
		if (!e.Controller.AttackController.IsStomping && OnlyDiesToStomp)
		{
			invulnerable = true;
			EffectUtil.PlayEffectAt(this, SquishFailedBecauseNotStompEffect, e.Controller.transform.position, false, false);
		}

		if (Helmet != null)
		{
			if (BreakDefense())
			{
				invulnerable = true;
				NPC.StunFor(StunDuration);
			}
		}

		if (_helmetBreakTime > 0f)
		{
			if (Time.time < _helmetBreakTime + _squishInvulnerableTime)
			{
				invulnerable = true;
			}
		}

		//otherwise the player can get stuck infintely squishing a bee that was punched into a tree.
		if (invulnerable && OnlyDiesToStomp && e.Controller.AttackController.IsStomping)
		{
			invulnerable = false;
		}

		if (invulnerable)
		{
			if (PlayerKnockbackOffset.sqrMagnitude > 0f)
			{
				Vector3 playerPos = PlayerController.Instance.transform.position;
				Vector3 playerKnockback = Ballistics.CalculateLaunchVelocity(playerPos, playerPos + transform.rotation * PlayerKnockbackOffset, -Physics.gravity.y, 5f, 1000f, false);

				e.OverrideJumpVelocity(playerKnockback);
			}

			if (NPC.Visual != null)
			{
				NPC.Visual.TriggerAnim(SquishFailedAnimTrigger);
			}
		}

		TakeDamage();
	}

	private void Start()
	{
		Events.RegisterEventHandler<NPCSquishAttemptEvent>(OnSquishAttempt);
		Events.RegisterEventHandler<NPCStateChangedEvent>(OnStateChanged);
		Events.RegisterEventHandler<DamageInteractionEvent>(OnDamage);
	}
}
