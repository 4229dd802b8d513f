namespace Melbetix.SuperLucky.Gameplay.Npc.Modifiers
{
    using UnityEngine;
    using Melbetix.SuperLucky.Interactions;

    public class NpcDoDeath : MonoBehaviour
    {
        private NPCElement _eNpc;

        private void Start()
        {
            _eNpc = GetComponent<NPCElement>();
            if (_eNpc != null)
            {
                _eNpc.Die(DeathType.Kicked, DamageType.Default);
            }
        }
    }
}
