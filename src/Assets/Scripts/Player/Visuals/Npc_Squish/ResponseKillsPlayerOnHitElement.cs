using System.Collections;
using System.Collections.Generic;
using UnityEngine;


//GAME-SPECIFIC CODE
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Gameplay.Burrow;
using Melbetix.SuperLucky.Interactions;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Config;
public class ResponseKillsPlayerOnHitElement : InteractionSource
{
    //if true, then the element will seem very small when it's stunned (so the player can run over it harmlessly)
    public const bool IsMostlyHarmlessWhenStunned = false;

	//the type of damage dealt on hit
    public DamageType DamageType = DamageType.Default;
    
    //the amount of time the NPC will remain on cooldown after damaging the player
    public float WaitDurationAfterDamaging = 3f;

    public float UncollidableAfterAirHitDuration = 1f;
    public float UncollidableAfterRunnerHitDuration = 1f;
    
    [Tooltip("Whether or not we're allowed to damage the player.")]
    public bool CanDamagePlayer = true;

    private NPCSquishAttemptEvent _squishAttempt;
    private void OnSquishAttempt(NPCSquishAttemptEvent e)
    {
        _squishAttempt = e;
    }

    protected override void OnCollisionInteraction(CollisionInteractionEvent e)
    {
        if(e.IsPlayerInteraction)
        {
            if (e.Player != null)
            {
                HandlePlayerCollision(e.Player, e.Normal);
            }
        }        
    }

    protected virtual bool TryPlayerCollision(PlayerController controller, Vector3 hitNormal)
    {
        return true;
    }

    public virtual void HandlePlayerCollision(PlayerController controller, Vector3 hitNormal)
    {
        _squishAttempt = null;

        if (this.enabled == false)
        {
            return;
        }

        //ok dead is dead
        if (controller.IsDead)
        {
            return;
        }

        NPCElement npc = GetComponent<NPCElement>();
        
        if (npc == null || !npc.IsAlive)
        {
            return;
        }

        if (npc.IsPlayerInteractionOnCooldown)
        {
            return;
        }

        if (TryPlayerCollision(controller, hitNormal) == false)
        {
            return;
        }

        if (CanDamagePlayer == false)
        {
            return;
        }

        if (_squishAttempt != null && _squishAttempt.CanDamagePlayer == false)
        {
            return;
        }

        //make NPCs not dangerous when they are small
        if (npc.MostlyHarmless)
        {
            return;
        }

        BurrowBumpEffects burrowBump = GetComponentInChildren<BurrowBumpEffects>();
        if (burrowBump != null && !burrowBump.ShouldDamagePlayer && controller.IsBurrowBumping)
        {
            return; //NO COLLIDE
        }

        DamageInteractionEvent e = new DamageInteractionEvent(this, DamageType, 1, DeathType.Damage, Vector3.zero, 0f, false, npc.EnemyTypeValue);
        controller.Events.SendEvent(e);
        
        if (e.IsAccepted)
        {
            if (npc.WaitsAfterDamaging)
            {
                npc.WaitFor(WaitDurationAfterDamaging, true);
            }

            if(npc.KnockbackAfterDamaging)
            {
                npc.KnockbackFromPlayer();
            }

            if (GameConfiguration.Instance.ActiveLevelSettings.TypeOfLevel == LevelSettings.LevelType.Runner)
            {
                StartCoroutine(IgnoreCollisionWithPlayerForDuration(UncollidableAfterRunnerHitDuration));
            }
            else if (PlayerController.Instance.MoveState == PlayerMoveState.InAir)
            {
                StartCoroutine(IgnoreCollisionWithPlayerForDuration(UncollidableAfterAirHitDuration));
            }
            npc.Visual.TriggerReact();
        }
    }

    /// <summary>
    /// Prevents an NPC from bumping the Player for a given duration. This allows us to damage them once, and prevent them from hitting
    /// us in the process (This being important in Runner levels).
    /// </summary>
    /// <param name="duration">Duration.</param>
    private IEnumerator IgnoreCollisionWithPlayerForDuration(float duration)
    {
        Physics.IgnoreCollision(GetComponent<Collider>(), PlayerController.Instance.gameObject.GetComponentInChildren<Collider>(), true);
        yield return new WaitForSeconds(duration);
        Physics.IgnoreCollision(GetComponent<Collider>(), PlayerController.Instance.gameObject.GetComponentInChildren<Collider>(), false);
    }

    protected virtual void Start()
    {
        base.Start();

        Events.RegisterEventHandler<NPCSquishAttemptEvent>(OnSquishAttempt);
    }
}
