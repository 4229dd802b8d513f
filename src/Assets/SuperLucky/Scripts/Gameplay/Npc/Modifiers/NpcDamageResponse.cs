/*
 * Base for NPC reactions to health changes. For a living NPC, Start's handler accepts each health
 * event. Changes caused by damage go to DamageResponseHandler, but only when their damage type's
 * bit is in DamageMask; other changes go to HealthResponseHandler. Subclasses override these
 * hooks, and DamageEventHandler receives the raw damage interaction events.
 */
namespace Melbetix.SuperLucky.Gameplay.Npc.Modifiers
{
    using Melbetix.SuperLucky.Interactions;
    using UnityEngine;

    public class NpcDamageResponse : NPCModifier
    {
        [HideInInspector]
        public int DamageMask;

        protected bool DamageTypeResponseEnabled(DamageType damageType)
        {
            // Bitwise test: with DamageMask 6, a damage type of value 2 passes and one of value 1
            // does not.
            return ((int)damageType & DamageMask) != 0;
        }

        protected virtual void DamageEventHandler(DamageInteractionEvent e)
        {
        }

        protected virtual void DamageResponseHandler(HealthStateChangeEvent e)
        {
        }

        protected virtual void HealthResponseHandler(HealthStateChangeEvent e)
        {
        }

        protected void OnHealthStateChange(HealthStateChangeEvent e)
        {
            if (this == null || !enabled || NPC == null || !e.WasAlive)
            {
                return;
            }

            if (e.DamageInteractionEvent != null)
            {
                if (!DamageTypeResponseEnabled(e.DamageInteractionEvent.DamageType))
                {
                    return;
                }

                e.Accept();
                DamageResponseHandler(e);
            }
            else
            {
                e.Accept();
                HealthResponseHandler(e);
            }
        }

        protected void Start()
        {
            if (NPC != null)
            {
                Events.RegisterEventHandler<HealthStateChangeEvent>(OnHealthStateChange);
                Events.RegisterEventHandler<DamageInteractionEvent>(DamageEventHandler);
            }
        }
    }
}
