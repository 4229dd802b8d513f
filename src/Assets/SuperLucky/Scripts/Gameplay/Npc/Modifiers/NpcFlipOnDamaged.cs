/*
 * Flips the NPC when health changes from an enabled damage type, passing the damage event's
 * DeathDuration, or 1 when no damage event is attached.
 */
namespace Melbetix.SuperLucky.Gameplay.Npc.Modifiers
{
    using Melbetix.SuperLucky.Interactions;

    public class NpcFlipOnDamaged : NpcDamageResponse
    {
        protected override void DamageResponseHandler(HealthStateChangeEvent e)
        {
            if (e.DamageInteractionEvent != null)
            {
                NPC.Flip(e.DamageInteractionEvent.DeathDuration);
            }
            else
            {
                NPC.Flip(1f);
            }
        }
    }
}
