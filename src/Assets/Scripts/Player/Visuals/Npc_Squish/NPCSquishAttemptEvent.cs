/*
 * Holds one squish attempt between an NPC and the player, so that handlers can block the squish,
 * allow player damage or supply a replacement jump velocity. It starts with squishing allowed,
 * player damage off and no override.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public class NPCSquishAttemptEvent
{
    public NPCSquishAttemptEvent(NPCElement npc, PlayerController controller)
    {
        NPC = npc;
        Controller = controller;
        CanSquish = true;
    }

    public NPCElement NPC
    {
        get;
        private set;
    }

    public PlayerController Controller
    {
        get;
        private set;
    }

    public bool ShouldOverrideJumpVelocity
    {
        get;
        private set;
    }

    public Vector3 JumpVelocityOverride
    {
        get;
        private set;
    }

    public bool CanSquish
    {
        get;
        private set;
    }

    public bool CanDamagePlayer
    {
        get;
        private set;
    }

    public void Disable()
    {
        CanSquish = false;
    }

    public void EnablePlayerDamage()
    {
        CanDamagePlayer = true;
    }

    public void OverrideJumpVelocity(Vector3 velocity)
    {
        // The flag is set together with the velocity, so readers should check
        // ShouldOverrideJumpVelocity before using JumpVelocityOverride.
        ShouldOverrideJumpVelocity = true;
        JumpVelocityOverride = velocity;
    }
}
