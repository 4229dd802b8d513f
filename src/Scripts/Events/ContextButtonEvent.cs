/*
 * Interaction event carrying two flags, ScaleIn and Immediate; the only constructor always sets
 * ScaleIn, so its true initializer never survives.
 */
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

namespace Melbetix.SuperLucky.Events
{
    public class ContextButtonEvent : InteractionEvent
    {
        public ContextButtonEvent(Component sourceComponent, bool scaleIn, bool immediate = false) : base(sourceComponent)
        {
            ScaleIn = scaleIn;
            Immediate = immediate;
        }

        public bool Immediate;

        public bool ScaleIn = true;
    }
}
