using Melbetix.Unity.Events;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Debug;
using Melbetix.SuperLucky.Interactions;

/// <summary>
/// Parts of a npc that add behaviours or modify the NPC
/// </summary>
public class NPCModifier : Element
{
    private NPCElement _npc;

    public NPCElement NPC
    {
        get
        {
            if (_npc == null)
            {
                _npc = this.FindComponentUpwards<NPCElement>(false);
            }

            return _npc;
        }
    }
}
