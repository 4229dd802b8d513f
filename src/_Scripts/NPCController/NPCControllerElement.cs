/*
 * Base class for NPC controllers. It lazily caches the sibling NPCElement and can forward updates
 * to a passive controller, which is PassiveOverride when assigned and otherwise the NPC's own.
 */
using UnityEngine;

public abstract class NPCControllerElement : Element
{
    public NPCElement NPC
    {
        get
        {
            if (_npc == null)
            {
                _npc = GetComponent<NPCElement>();
            }
            return _npc;
        }
    }

    protected virtual void UpdatePassive(float deltaTime)
    {
        var passiveController = PassiveOverride != null ? PassiveOverride : NPC.PassiveController;
        // Skipping itself stops a controller that is also the passive one from calling its own
        // DoUpdate in a loop.
        if (passiveController != null && passiveController != this && passiveController.enabled)
        {
            passiveController.DoUpdate(deltaTime);
        }
    }

    public NPCControllerElement PassiveOverride;
    private NPCElement _npc;

    public abstract void DoUpdate(float deltaTime);
}
