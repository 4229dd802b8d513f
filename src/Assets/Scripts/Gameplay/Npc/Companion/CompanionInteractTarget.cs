/*
 * Marks an object a companion can be sent to. Interact toggles the linked SignalSwitch, doing
 * nothing when none is assigned.
 */
using Melbetix.SuperLucky.Triggerable;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Npc.Companion
{
    public class CompanionInteractTarget : Element
    {
        [SerializeField] private SignalSwitch SignalSwitch;
        public bool isCollectable = true;
        
        public void Interact()
        {
            if (SignalSwitch != null)
            {
                SignalSwitch.Toggle();
            }
        }
    }
}
