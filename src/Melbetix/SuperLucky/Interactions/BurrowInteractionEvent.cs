// A burrowing player dug into or bumped a BurrowInteractable; sent on the interactable's own Events.
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
    public class BurrowInteractionEvent : InteractionEvent
    {
        public BurrowInteractionEvent(Component source) : base(source)
        {
        }

        public override PlayerController Player
        {
            get
            {
                PlayerController player = base.Player;
                return player != null ? player : PlayerController.Instance;
            }
        }
    }
}
