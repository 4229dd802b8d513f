/*
 * Applies two inspector flags to sibling NPC components once at start-up, then removes itself.
 * When an NPCElement is present, the flags toggle the player-targeting element and the spline
 * waypoint controller. With waypoints on, that controller also becomes the NPC's passive
 * controller.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Npc
{
    public class NpcMovementConfigurator : MonoBehaviour
    {
        [SerializeField]
        private bool _shouldTargetPlayer = true;

        [SerializeField]
        private bool _shouldUseWaypoints = true;

        private void Start()
        {
            NPCElement npc = GetComponent<NPCElement>();

            if (npc != null)
            {
                NPCTargetPlayerElement targetPlayerElement = GetComponent<NPCTargetPlayerElement>();

                if (targetPlayerElement != null)
                    targetPlayerElement.enabled = _shouldTargetPlayer;

                NpcSplineWaypointController waypointController = GetComponent<NpcSplineWaypointController>();

                if (waypointController != null)
                {
                    waypointController.enabled = _shouldUseWaypoints;

                    if (_shouldUseWaypoints)
                        npc.PassiveController = waypointController;
                }
            }

            // Only this component is destroyed, even when no NPCElement was found, so the
            // configuration runs once.
            Destroy(this);
        }
    }
}
