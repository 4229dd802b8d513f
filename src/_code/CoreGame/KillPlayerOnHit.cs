/*
 * Damages or kills the player on contact with this object, through the base trigger, through
 * collision events on this object's event channel, or on any burrow state change when enabled; it
 * can also hurt NPCs that enter its trigger. Every player path funnels into OnPlayerEnter, which
 * either kills outright or sends a DamageInteractionEvent carrying Damage and DamageType.
 */
using UnityEngine;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;
using Melbetix.Unity.Events;

public class KillPlayerOnHit : TriggerOnPlayerTrigger
{
    public DeathType DeathType;
    public bool      AlwaysLethal = true;
    public int       Damage = 1;
    public DamageType DamageType = DamageType.Default;
    public bool      DamageNPC = false;
    public bool      TriggerOnBurrowBump = false;

	protected override void Awake()
    {
        // The LocalEvents component is ensured before base.Awake and before the handlers below are
        // registered.
        HelperFunctions.EnsureComponent<LocalEvents>(this);
        base.Awake();
		Events.RegisterEventHandler<PlayerCollisionEvent>(OnPlayerCollision);
        Events.RegisterEventHandler<BurrowStateEvent>(OnBurrowCollision);
	}

    private void OnPlayerCollision (PlayerCollisionEvent e)
    {
        // Tail swipes are skipped, and the collider hit must be this transform or one of its
        // children, so relayed collisions with unrelated objects do nothing.
        if (e.CollisionType != PlayerCollisionType.TailSwipe && e.Other != null)
            if (HelperFunctions.EqualsOrIsDeepChildOf (e.Other.transform, transform))
                OnPlayerEnter (e.Controller);
	}

    private void OnBurrowCollision(BurrowStateEvent e)
    {
        // Ignores the event's contents and hits the PlayerController singleton on every burrow
        // state change.
        if (TriggerOnBurrowBump)
            OnPlayerEnter(PlayerController.Instance);
    }

    protected override void OnTriggerEnter(Collider other)
    {
        base.OnTriggerEnter(other);
        if (DamageNPC)
        {
            // Lethal NPC hits always use DeathType.Kicked and DamageType.Default, not the
            // configured fields.
            NPCElement npc = HelperFunctions.FindComponentUpwards<NPCElement>(other, false);
            if (npc != null)
            {
                if (AlwaysLethal)
                    npc.Die(DeathType.Kicked, DamageType.Default);
                else npc.Events.SendEvent(new DamageInteractionEvent (this, DamageType,
                    Damage, DeathType.Damage));
            }

        }
    }

    protected override void OnPlayerEnter(PlayerController player)
    {
        // Ignore tailswipes cause over collisions are handled by OnPlayerCollision()
        if (enabled && !CurrentTriggerIsTailSwipe)
        {
            // The non-lethal path reports DeathType.Damage instead of the DeathType field.
            if (AlwaysLethal) player.Kill(DamageType, DeathType);
            else player.Events.SendEvent(new DamageInteractionEvent(this, DamageType,
                Damage, DeathType.Damage));
        }
    }
}
