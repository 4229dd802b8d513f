/*
 * Reacts to damage on the NPC by forcing a burrowing chaser out of the ground with an effect, and
 * can also end the player's burrow. The unburrow length comes from the damage interaction when one
 * is attached.
 */
using UnityEngine;

using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;

namespace Melbetix.SuperLucky.Gameplay.Npc.Modifiers
{
    public class NpcUnBurrowDamageResponse : NpcDamageResponse
    {
        [SerializeField]
        private bool _shouldUnburrowPlayer = false;

        [SerializeField]
        private string _unburrowEffect = "UnburrowEffectLinked";

        protected override void DamageResponseHandler(HealthStateChangeEvent e)
        {
            NpcBurrowChasingController burrowController = NPC.GetComponent<NpcBurrowChasingController>();
            
            if (burrowController != null)
            {
                if(e.DamageInteractionEvent != null)
                {
                    EffectUtil.PlayEffect(this, _unburrowEffect);
                    // Twice the death duration, so 0.75 gives 1.5; without a damage interaction a
                    // fixed 1 is used instead.
                    burrowController.ForceUnBurrow(e.DamageInteractionEvent.DeathDuration * 2f);
                } 
                else 
                {
                    EffectUtil.PlayEffect(this, _unburrowEffect);
                    burrowController.ForceUnBurrow(1);
                } 
            }
            
            // Runs whether or not the NPC has a burrow controller.
            if(_shouldUnburrowPlayer == true)
            {
                PlayerController.Instance.Events.SendEvent(new BurrowStateEvent(this, BurrowStateEvent.BurrowStateEventType.EndBurrow));
            }
        }
    }
}
