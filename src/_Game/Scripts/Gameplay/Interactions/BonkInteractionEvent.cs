/*
 * Event that carries only its source component and adds no data of its own.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
    public class BonkInteractionEvent : InteractionEvent
    {
        public BonkInteractionEvent(Component source) : base(source)
        {

        }
    }
}
