/*
 * Kills the owning NPC with default damage whenever its event bus delivers a mine cart track event
 * flagged as a stomp.
 */
namespace Melbetix.SuperLucky.Interactions
{
    using Melbetix.SuperLucky.Gameplay.MineCartSystem;

    public class NpcDieOnMineCartStomp : NPCModifier
    {
        private void Start()
        {
            NPC.Events.RegisterEventHandler<MineCartTrackEvent>(OnMineCartStomp);
        }

        private void OnMineCartStomp(MineCartTrackEvent e)
        {
            if (e.IsMineCartStomp && NPC != null)
            {
                NPC.Die(DeathType.Damage, DamageType.Default);
            }
        }
    }
}
