/*
 * Replaces the NPC with another prefab when it is hit. Tail swipes and NPC state changes both lead
 * to OnHit, which swaps at once or after SwapDelay while firing an animation trigger. The swap
 * plays two effects and destroys the NPC's object, then spawns ToSpawn at the offset pose. On the
 * new object it calls TemporaryStateToggle on two response components, carries over rigidbody
 * motion, and stuns the new NPC after 0.1 seconds. The OnlySwapOn flags choose which events count.
 */
using System;
using Melbetix.Unity.Events;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Debug;
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

public class NPCSwapOnHit : NPCModifier
{

    public GameObject ToSpawn;
    public Vector3 LocalOffset;
    public string SwapEffect;
    public string SwapEffect2;
    public bool EnableDeathEffect = false;

    public bool OnlySwapOnDeath;
    public bool OnlySwapOnSquish;

    public float SwapDelay;
    public string SwapAnimationTrigger;
    /// <summary>
    /// This guard makes one swap per instance, even though stunned, dying and dead events can each
    /// reach OnHit.
    /// </summary>
    bool _hit = false;


    [Tooltip("Takes priority over OnlySwapOnDeath")]
    public bool OnlySwapOnKick;

    void OnHit()
    {
        if (_hit) return;
        _hit = true;

        if (SwapDelay > 0)
        {
            this.DelayAction(DoSwap, SwapDelay);
            if (!String.IsNullOrEmpty(SwapAnimationTrigger))
            {
                Animator a = GetComponentInChildren<Animator>();
                if (a != null)
                {
                    a.SetTrigger(SwapAnimationTrigger);
                }
            }
        }
        else
        {
            DoSwap();
        }
        
    }

    void DoSwap()
    {
        // The spawn pose is captured from this transform before the NPC object is destroyed.
        Vector3 pos = transform.TransformPoint(LocalOffset);
        Quaternion q = transform.rotation;

        EffectUtil.PlayEffect(this, SwapEffect);
        EffectUtil.PlayEffect(this, SwapEffect2);

        // Unity defers Destroy to the end of the frame, so the transform and rigidbody are still
        // readable below.
        Destroy(NPC.gameObject);

        // When ToSpawn is null, the NPC is simply removed.
        if (ToSpawn == null) return;

        GameObject spawned = GameObject.Instantiate(ToSpawn, pos, q);
        ResponseDiesBySquishingElement diesToSquish = spawned.GetComponent<ResponseDiesBySquishingElement>();
        ResponseKillsPlayerOnHitElement killsPlayerElement = spawned.GetComponent<ResponseKillsPlayerOnHitElement>();
        if (killsPlayerElement != null)
        {
            killsPlayerElement.TemporaryStateToggle(false, 0.25f);
        }
        if (diesToSquish != null)
        {
            diesToSquish.TemporaryStateToggle(false, 0.25f);
        }

        // The velocity is read from this object's rigidbody and copied only when both rigidbodies
        // are non-kinematic.
        Rigidbody rigidBody = GetComponent<Rigidbody>();

        if (rigidBody != null && !rigidBody.isKinematic)
        {
            Rigidbody spawnedRigidBody = spawned.GetComponent<Rigidbody>();
            if (spawnedRigidBody != null && !spawnedRigidBody.isKinematic)
            {
                spawnedRigidBody.velocity = rigidBody.velocity;
                spawnedRigidBody.angularVelocity = rigidBody.angularVelocity;
            }
        }

        NPCElement npc = spawned.GetComponent<NPCElement>();
        if (npc != null)
        {
            // After 0.1 seconds the spawned NPC is marked knocked back and stunned for 2 seconds.
            npc.DelayAction(() => {
                npc.KnockedBack = true;
                npc.StunFor(2f, false);
            }, 0.1f);
        }

    }

    void OnPlayerCollision(PlayerCollisionEvent e)
    {
        // Tail swipes count when kick-only mode is set, even if OnlySwapOnDeath is also set, or
        // whenever death-only mode is off.
        if (OnlySwapOnKick || !OnlySwapOnDeath)
        {
            if (e.CollisionType == PlayerCollisionType.TailSwipe)
            {
                OnHit();
            }
        }
    }

    void OnStateChange(NPCStateChangedEvent e)
    {
        // In kick-only mode, state changes never trigger a swap.
        if (OnlySwapOnKick) return;

        if (OnlySwapOnDeath)
        {
            // The squish filter applies only in death-only mode and checks the NPC's DeathType.
            if (OnlySwapOnSquish && NPC.DeathType != DeathType.Squished) return;

            if (e.NPC.State == NPCState.Dying)
            {
                // On Dying, the score and death-effect flags are set ahead of time, but the swap
                // waits for Dead.
                NPC.KillScoreEnabled = EnableDeathEffect;
                if (NPC.Visual != null)
                {
                    NPC.Visual.DeathEffectEnabled = EnableDeathEffect;
                }
            }
            if (e.NPC.State != NPCState.Dead) return;
            OnHit();
        }
        else
        {
            // Outside death-only mode, a stunned, dying or dead state each triggers the swap.
            if (e.NPC.State == NPCState.Dying || e.NPC.State == NPCState.Stunned || e.NPC.State == NPCState.Dead)
            {
                NPC.KillScoreEnabled = EnableDeathEffect;
                if (NPC.Visual != null)
                {
                    NPC.Visual.DeathEffectEnabled = EnableDeathEffect;
                }
                OnHit();
            }
        }
    }

    void Start()
    {
        Events.RegisterEventHandler<PlayerCollisionEvent>(OnPlayerCollision);
        Events.RegisterEventHandler<NPCStateChangedEvent>(OnStateChange);
    }
}
