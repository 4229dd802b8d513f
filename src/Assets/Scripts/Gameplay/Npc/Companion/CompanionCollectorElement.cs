/*
 * Lets a companion fetch collectables. When the player sends it to a target that has both
 * CompanionInteractTarget and TriggerOnPlayerTrigger, it records that collectable and marks itself
 * collecting. Once the collectable is destroyed, Update raises a collection-completed event. A
 * completion event that matches the active collectable, or that names none, makes the follow
 * element pause for PauseTimeAtCollectable and then return to the player.
 */
using Melbetix.Events;
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Gameplay;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Npc.Companion
{
    public class CompanionCollectorElement : NPCModifier
    {
        private TriggerOnPlayerTrigger _activeCollectable;
        private CompanionFollowPlayerElement _followElement;
        private bool _isCollecting;
        private CompanionElement _companion;
        [SerializeField] private float PauseTimeAtCollectable = 3f;
            
        private void Start()
        {
            Events.RegisterEventHandler<PlayerCompanionCollectionCompletedEvent>(OnCompanionCollectionCompletedEvent);
            _companion = GetComponent<CompanionElement>();
            PlayerController.Instance.Events.RegisterEventHandler<PlayerCompanionGoToEvent>(OnGoToEvent);
            _followElement = GetComponent<CompanionFollowPlayerElement>();
            // Registers TurnIntoReward as the leaving behaviour, so a released companion spawns
            // its reward and is destroyed.
            _companion.OnLeavingPlayer += _companion.TurnIntoReward;
        }

        private void OnGoToEvent(PlayerCompanionGoToEvent e)
        {
            var potentialGoTo = e.GoTo.GetComponent<TriggerOnPlayerTrigger>();
            // Destinations missing either component leave the collecting state untouched.
            if (e.GoTo.GetComponent<CompanionInteractTarget>() != null && potentialGoTo != null)
            {
                _activeCollectable = potentialGoTo;
                _isCollecting = true;
            }
        }

        private void OnCompanionCollectionCompletedEvent(PlayerCompanionCollectionCompletedEvent e)
        {
            if (_followElement != null)
            {
                // Events raised from Update carry no collectable, so the null case accepts them.
                if (e.Collectable == null || e.Collectable.Equals(_activeCollectable))
                {
                    // The pause runs as a coroutine on this component, so disabling this object
                    // would stop it.
                    StartCoroutine(_followElement.PauseThenReturn(PauseTimeAtCollectable));
                    _isCollecting = false;
                }
            }
        }

        private void Update()
        {
            // A destroyed Unity object compares equal to null, so this detects that the
            // collectable was picked up or removed. It fires on the first frame after that.
            if (_activeCollectable == null && _isCollecting)
            {
                PlayerController.Instance.SendEvent(new PlayerCompanionCollectionCompletedEvent());
                gameObject.GetComponent<Collider>().SendEvent(new PlayerCompanionCollectionCompletedEvent());
                // Cleared so the completion is raised only once per collection.
                _isCollecting = false;
            }
        }
    }
}
