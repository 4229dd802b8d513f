/*
 * Kills the NPC on this object at Start with a kicked death and default damage, and does nothing
 * if there is no NPCElement.
 */
namespace Melbetix.SuperLucky.Gameplay.Npc.Modifiers
{
    using UnityEngine;
    using Melbetix.SuperLucky.Interactions;

    public class NpcDoDeath : MonoBehaviour
    {
        private NPCElement _npc;

        private void Start()
        {
            _npc = GetComponent<NPCElement>();
            if (_npc != null)
            {
                _npc.Die(DeathType.Kicked, DamageType.Default);
            }
        }
    }
}
