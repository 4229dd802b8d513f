/*
 * While the burrowing player stays inside this trigger, sends the player a BurrowStateEvent. The
 * event carries a destination transform, camera pitch options, whether to end the burrow on
 * arrival and an exit shared trigger name. It is resent on every stay callback, and nothing is
 * sent while the player is above ground.
 */
using UnityEngine;
using Melbetix.Unity;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Utility;
using Melbetix.Unity.Events;
using Melbetix.SuperLucky.Interactions;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.Motors.Player;

namespace Melbetix.SuperLucky.Gameplay.Player
{
    public class SetBurrowDestinationOnTrigger : TriggerOnPlayerTrigger
    {
        [SerializeField]
        private Transform _destination;

        [SerializeField]
        private bool _autoPitchUp;

        [SerializeField]
        private bool _autoPitchDown;

        [SerializeField, Tooltip("If fixed pitch, 2 = topdown, 0 = headlook, 1 = neutral ... [0,2]")]
        private float _autoPitchDestinationParameter = 1f;

        [SerializeField]
        private float _autoPitchSpeed = 20;

        [Header("Shared Trigger")]
        [SerializeField, SharedTrigger(VisualLinkType.Trigger)]
        private string _exitTrigger;

        [SerializeField, SharedTrigger(VisualLinkType.Trigger, false)]
        private string _enterTrigger;

        [SerializeField]
        private bool _endBurrowOnCompletion;

        void OnTriggerStay(Collider other)
        {
            EvaluateTriggerStay(other);
        }

        protected override void OnPlayerStay(PlayerController player)
        {
            // The check runs on every stay callback, so a player who starts burrowing while
            // already inside the trigger still gets the event.
            if(player.IsBurrowing)
            {
                var burrowStateEvent = new BurrowStateEvent(this, _destination, _autoPitchUp, _autoPitchDown, _autoPitchSpeed, _endBurrowOnCompletion, _exitTrigger);
                player.Events.SendEvent(burrowStateEvent);
            }
        }    
    }
}
