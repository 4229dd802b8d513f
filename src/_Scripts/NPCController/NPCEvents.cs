/*
 * Event payload classes for NPC target changes, state changes, knockback impacts, the start and
 * end of waiting, and death. Each type only carries data set once in its constructor. Most carry
 * the affected NPC. The death event instead carries the damage event that caused it.
 */
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

public class NPCTargetChangedEvent
{
    public NPCTargetChangedEvent(NPCElement npc)
    {
        NPC = npc;
    }

    public NPCElement NPC { get; private set; }
}


public class NPCStateChangedEvent
{
    public NPCStateChangedEvent(NPCElement npc)
    {
        NPC = npc;
    }

    public NPCElement NPC { get; private set; }
}

public class NPCKnockbackImpactEvent {
    public NPCKnockbackImpactEvent(NPCElement npc) {
        NPC = npc;
    }
    
    public NPCElement NPC { get; private set;}
}

public class NPCBeginWaitingEvent {
    public NPCBeginWaitingEvent (NPCElement npc) {
        NPC = npc;
    }
    public NPCElement NPC {get;private set;}
}
public class NPCFinishedWaitingEvent {
    public NPCFinishedWaitingEvent (NPCElement npc) {
        NPC = npc;
    }
    public NPCElement NPC {get;private set;}
}

public class NPCDeathEvent { 
    public NPCDeathEvent(DamageInteractionEvent e)
    {
        KillingBlow = e;
    }

    public DamageInteractionEvent KillingBlow {get;private set;}
}
