/*
 * Stuns, for StunDuration, the NPC found by walking upward from a damage event's source component,
 * then disables itself so it reacts only once.
 */
using Melbetix.SuperLucky.Interactions;
using System;
using UnityEngine;

[AddComponentMenu("")]
[Obsolete("Use NpcStunnedDamageResponse instead")]
public class StunNPCOnDamage : Element
{
    public float StunDuration = -1;

    private void OnDamage(DamageInteractionEvent e)
    {
        // Unity's overloaded equality makes this true once the component is destroyed, so a
        // handler that is still registered returns without doing anything.
        if (this == null)
            return;

        if (!enabled)
            return;

        if (e.SourceComponent != null)
        {
            NPCElement npc = HelperFunctions.FindComponentUpwards<NPCElement>(e.SourceComponent);

            if (npc != null)
            {
                npc.StunFor(StunDuration);
                enabled = false;
            }
        }
    }

    private void Awake()
    {
        Events.RegisterEventHandler<DamageInteractionEvent>(OnDamage);
    }
}
