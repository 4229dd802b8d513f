/*
 * Turns a fast, primed rigidbody into a projectile that damages what it hits through interaction
 * events. Update recomputes FastEnoughToDamage each frame, and OnCollisionEnter acts only while
 * Primed and that flag both hold. It first offers any struck NPC to PunchNPC, then decides whether
 * to send a plain DamageInteractionEvent to the collider, with special rules when the hit body has
 * a PlayerController. PunchNPC acts only during the player's AirStunJump. It lets the NPC's own
 * handlers claim a ProjectilePunchEvent first; otherwise it sends damage, stun and knockback
 * events to an NPC that has a Rigidbody and briefly slows time.
 */
using Melbetix;
using Melbetix.Events;
using Melbetix.Unity;
using Melbetix.Unity.Audio;
using Melbetix.SuperLucky.Interactions;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

/// <summary>
/// Sent to the NPC before the default punch; a handler calls MarkAsHandled to make PunchNPC return
/// early.
/// </summary>
public class ProjectilePunchEvent
{
    public GameObject Target { get; private set; }
    public Vector3 Direction { get; private set; }
    public bool WasHandled { get; private set; }

    public ProjectilePunchEvent(GameObject target, Vector3 direction)
    {
        Target = target;
        Direction = direction;
    }

    public void MarkAsHandled()
    {
        WasHandled = true;
    }
}

public class ProjectilePunch : MonoBehaviour
{
    public const float PhysicalKillLaunchHeight = 3f;
    public const float PhysicalKillLaunchDistance = 3f;
    public const float PhysicalKillDuration = 0.5f;

    public bool Primed;

    public float MinSpeedToDamage = 4f;

    public bool DamagesPlayer = true;

    public bool FastEnoughToDamage;

    public bool WorksBelowPlayer;

    void Update()
    {
        if (Primed)
        {
            // Compares squared speeds; with MinSpeedToDamage 4, the squared speed must exceed 16,
            // so moving at exactly 4 does not count.
            FastEnoughToDamage = (GetComponent<Rigidbody>() != null && GetComponent<Rigidbody>().velocity.sqrMagnitude > MinSpeedToDamage * MinSpeedToDamage);
        }
        else
        {
            FastEnoughToDamage = false;
        }
    }

    /// <summary>
    /// Returns true when the punch was handled, either by an event handler or by the default
    /// rigidbody path, and false in every other case.
    /// </summary>
    public static bool PunchNPC(Component source, NPCElement npc, Vector3 direction, bool lethal = true, float intensity = 1.0f)
    {
        if (npc != null && npc.IsAlive)
        {
            // A non-lethal punch still needs an NPC that can be stunned.
            if (lethal || npc.CanBeStunned)
            {
                if (npc.CanBeKicked)
                {
                    if (PlayerController.Instance.JumpType == PlayerJumpType.AirStunJump)
                    {
                        // First let's see if anything takes care of this logic first...

                        var ppe = new ProjectilePunchEvent(npc.gameObject, direction);
						npc.Events.SendEvent(ppe);

                        // A handler has taken over, so the default damage, stun and knockback
                        // sequence is skipped.
                        if(ppe.WasHandled)
                        {
                            return true;
                        }

                        var rigidbody = npc.GetComponent<Rigidbody>();

                        if (rigidbody != null)
                        {
							npc.Events.SendEvent(new DamageInteractionEvent(source, DamageType.TailSwiped, 1, DeathType.Kicked, direction, 0.5f));

                            var stun = new StunInteractionEvent(source, 0, DamageType.TailSwiped, DeathType.Damage, Vector3.zero);
                            
                            npc.Events.SendEvent(stun);

                            var knockback = new KnockbackInteractionEvent(source, 0, Vector3.zero, DeathType.Kicked, 0f);

							npc.Events.SendEvent(knockback);

							// Slows time for half of PhysicalKillDuration, that is 0.25.
							TimeController.SlowTime(PhysicalKillDuration * 0.5f, 0.3f);
                            
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    void OnCollisionEnter(Collision collision)
    {
		
        if (Primed && FastEnoughToDamage)
        {
            if (collision.rigidbody != null)
            {
                var npc = collision.rigidbody.GetComponent<NPCElement>();

                if (npc != null)
                {
					// The result is not used, so the generic damage below can still be sent to the
					// same collider.
					PunchNPC(this, npc, GetComponent<Rigidbody>().velocity);
                }
            }

            bool doDamage = true;

            if (collision.rigidbody != null)
            {
                var player = collision.rigidbody.GetComponent<PlayerController>();

                if (player != null)
                {
                    // In this case damage goes through only if at least one contact normal has a
                    // positive y component.
                    if (DamagesPlayer && !WorksBelowPlayer)
                    {
                        doDamage = false;
                        
                        for (int i = 0; i < collision.contacts.Length; ++i)
                        {
                            var contact = collision.contacts[i];

                            if (contact.normal.y > 0f)
                            {
                                doDamage = true;
                                break;
                            }
                        }
                    }
                    else if (!DamagesPlayer)
                    {
                        doDamage = false;
                    }
                }
            }

            if (doDamage)
            {
				// Sent to the collider that was hit, whether or not it belongs to a player or an
				// NPC.
				collision.collider.SendEvent(new DamageInteractionEvent(this, DamageType.Default, 1));
            }
        }
    }
}
