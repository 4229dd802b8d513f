/*
 * Subclasses NpcSplineWaypointController without adding or overriding any members.
 */
namespace Melbetix.SuperLucky.Gameplay.Npc
{
    public class NpcBurrowSplineWaypointController : NpcSplineWaypointController
    {
    }
}
