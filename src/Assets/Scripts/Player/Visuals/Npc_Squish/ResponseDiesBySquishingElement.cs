/*
 * Decides whether a player touching an NPC gets hurt or squishes the NPC, through the
 * TryPlayerCollision override that the base class's HandlePlayerCollision calls. Returning true
 * hands control back to the base class's damage checks, and returning false ends the collision
 * with no damage to the player. Height and contact-normal tests pick a side or low contact (return
 * true). Otherwise the player bounces, and an NPCSquishAttemptEvent lets listeners veto the squish
 * or override the bounce. A successful squish sends damage, stun and knockback to the NPC. If that
 * kills it, the NPC's colliders are turned off and nearby flagged NPCs are thrown outward.
 */
using Melbetix.SuperLucky.Interactions;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Gameplay.Character;
using Melbetix.SuperLucky.Gameplay.Burrow;
using Melbetix.SuperLucky.Config;
using UnityEngine;

public class ResponseDiesBySquishingElement : ResponseKillsPlayerOnHitElement
{
    /// <summary>
    /// Contact normals with a y below these values count as side or underside hits rather than
    /// landings from above.
    /// </summary>
    public const float SquishYNormal = .3f;
    public const float AirSquishYNormal = -.1f;
    public const float KnockbackSpeed = 8;
    public const float RadiusForKnockback = 2;
    public const float KnockbackAngle = -30;
    public const float DeathDuration = .35f;

    public bool OnlySquishWhileStunned = false;
    public bool CanBeSquished = true;
    public float MinYOffsetToBeSquished = 0.1f;
    public float MinYOffsetToBeSquishedOnGround = 0.5f;
    public float ExtraYOffsetForSquish;
    
    private int _lastPlayerHit;

    /// <summary>
    /// An NPC-less element always accepts. Otherwise listeners may clear CanSquish on the event.
    /// The base class registers a handler for this event type on the same Events and later checks
    /// the event's CanDamagePlayer.
    /// </summary>
    private bool CanSquish(out NPCSquishAttemptEvent squishEvent)
    {
        NPCElement npc = GetComponent<NPCElement>();
        if (npc == null)
        {
            squishEvent = null;
            return true;
        }

        squishEvent = new NPCSquishAttemptEvent(npc, PlayerController.Instance);
        Events.SendEvent(squishEvent);
        return squishEvent.CanSquish;
    }

    protected override bool TryPlayerCollision(PlayerController controller, Vector3 hitNormal)
    {
        if (this.enabled == false || CanBeSquished == false)
        {
            return true;
        }
        //ok dead is dead but we're also invulnerable
        CharacterHealth characterHealth = GetComponent<CharacterHealth>();
        // An invulnerable NPC returns false, so the player is neither bounced nor damaged.
        if (characterHealth != null && characterHealth.Invulnerable)
        {
            return false;
        }

        NPCElement npc = GetComponent<NPCElement>();
        if (npc == null || npc.IsAlive == false || npc.IsPlayerInteractionOnCooldown || PlayerController.Instance.CanSquishEnemies() == false)
        {
            return true;
        }

        //certain NPCs should only be squishable while they are stunned
        if (OnlySquishWhileStunned == true && npc.State != NPCState.Stunned)
        { 
           return true;
        }

        bool canSquish = false;
        bool isBurrowing = controller.ControllerState == PlayerControllerState.Burrowing;
        // The height threshold depends on the player's state: 0.5 on the ground and 0.1 in the air
        // by default, plus ExtraYOffsetForSquish. For example, a grounded player whose position is
        // 0.3 above the NPC falls below the threshold and takes the return-true path.
        float minYOffsetToBeSquished = controller.MoveState == PlayerMoveState.Grounded ? MinYOffsetToBeSquishedOnGround : MinYOffsetToBeSquished;
        minYOffsetToBeSquished += ExtraYOffsetForSquish;

        Vector3 playerPosition = controller.GetControllerPosition();

        //don't squish when stomping
        if (controller.AttackController.IsStomping == false && !isBurrowing)
        {
            //this must be done regardless of special state
            if (npc.IsLarge)
            {
                // Large NPCs also count a shallow contact normal, with y below 0.3, even when the
                // player is above the height threshold.
                if (hitNormal.y < SquishYNormal || playerPosition.y < transform.position.y + minYOffsetToBeSquished)
                {
                    canSquish = true;
                }
            }
            else if (playerPosition.y < transform.position.y + minYOffsetToBeSquished)
            {
                canSquish = true;
            }
            else if (controller.IsOrWasInMoveState(PlayerMoveState.InAir))
            {
                // A player above the threshold in the air gets the return-true path only during a
                // knockback jump with a shallow normal.
                if (controller.JumpType == PlayerJumpType.Knockback && hitNormal.y < SquishYNormal)
                {
                    canSquish = true;
                }
            }
            else if (hitNormal.y < AirSquishYNormal)
            {
                canSquish = true;
            }
        }

        // Burrowing always takes the return-true path, whatever the stomp and height tests gave.
        if (isBurrowing)
        {
            canSquish = true;
        }

        if (canSquish)
        {
            return true;
        }

        NPCSquishAttemptEvent attempt;

        //prevents contact bump damaging
        NPCElement npcElement = GetComponent<NPCElement>();

        // A motor-invulnerable NPC returns before any bounce is sent.
        if (npcElement != null && npcElement.IsMotorInvulnerable())
        {
            return true;
        }

        bool squishAccepted = CanSquish(out attempt);

        DamageType type = (isBurrowing ? DamageType.Burrow : DamageType.NPCSquish);
        BounceInteractionEvent bounceEvent;

        // A listener's override velocity replaces the default bounce along the NPC's up axis.
        if (attempt != null && attempt.ShouldOverrideJumpVelocity)
        {
            bounceEvent = new BounceInteractionEvent(this, attempt.JumpVelocityOverride, true, PlayerJumpType.PlatformBounce);
        }
        else
        {
            bounceEvent = new BounceInteractionEvent(this, transform.up, 2, 4, false, PlayerJumpType.PlatformBounce, 0);
        }
        // The bounce is sent only when the player is not in the Stomping action state. It is sent
        // before the veto check, so a vetoed squish still bounces the player.
        if (controller.ActionState != PlayerActionState.Stomping)
        {
            controller.Events.SendEvent(bounceEvent);
        }

        if (!squishAccepted)
        {
            return true;
        }

        npc.Visual.TriggerSquish();
        // Deals 1 damage with a DeathDuration of 0.35 and knocks the NPC back along its own
        // backward direction.
        npc.Events.SendEvent(new DamageInteractionEvent(controller, type, 1, DeathType.Squished, Vector3.zero, DeathDuration, false, NPCElement.EnemyType.Unknown));
        npc.Events.SendEvent(new StunInteractionEvent(controller, 1, DamageType.Default, DeathType.Damage, new Vector3()));
        npc.Events.SendEvent(new KnockbackInteractionEvent(controller, 1, -transform.forward, DeathType.Squished, 0));

        npc.CooldownPlayerInteraction();
        // An NPC that survives the hit returns true, and the base class's remaining checks then
        // run.
        if (npc.IsAlive)
        {
            return true;
        }

        //fall and prevent collisions
        HelperFunctions.ToggleAllColliders(npc.transform, false, true, false);
        npc.GetComponent<Rigidbody>().isKinematic = true;

        // Only NPCs within 2 units that are flagged for this, not already knocked back and moved
        // by a non-kinematic Rigidbody are thrown.
        Collider[] knockBackables = Physics.OverlapSphere(transform.position, RadiusForKnockback);
        foreach (Collider c in knockBackables)
        {
            NPCElement npcEle = c.FindComponentUpwards<NPCElement>(true);
            if (npcEle == null || npcEle == npc || npcEle.KnockedBackNearSquish == false || npcEle.KnockedBack || npcEle.GetComponent<Rigidbody>() == null || npcEle.GetComponent<Rigidbody>().isKinematic == true)
            {
                continue;
            }

            //knockback from npc forwards
            Vector3 toNPC = npcEle.transform.position - transform.position;
            toNPC.y = 0;
            // The direction points horizontally away from the squished NPC and is pitched 30
            // degrees upward. At KnockbackSpeed 8 that gives about 6.9 horizontally and 4 upward.
            Quaternion knockbackDirection = Quaternion.LookRotation(toNPC) * Quaternion.AngleAxis(KnockbackAngle, Vector3.right);
            npcEle.GetComponent<Rigidbody>().velocity = knockbackDirection * Vector3.forward * KnockbackSpeed;
            npcEle.WaitFor(.5f, true);
            npcEle.KnockedBack = true;
        }
        // The squish killed the NPC, so returning false stops the base class from damaging the
        // player.
        return false;
    }
}
