/*
 * Keeps an object's physics layer matched to the player's burrow state, so the object collides
 * with the player both above and below ground. Start subscribes to the player's BurrowStateEvent
 * and sets the starting layer from IsBurrowing. Each successful begin or end moves the object to
 * the burrow or non-burrow layer and then calls a virtual hook that subclasses can override.
 * OnDestroy removes the subscription.
 */
using UnityEngine;
using Melbetix.Events;
using Melbetix.Unity;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Events;
using Melbetix.Unity.Utility;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Interactions;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Gameplay.Pickups;
using Melbetix.SuperLucky.Gameplay.Motors.Player;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.Motors;

namespace Melbetix.SuperLucky.Gameplay.Burrow
{
    public class CollidesWithBurrowingPlayerToo : Element
    {
        void Start()
        {
            // PlayerController.Instance must exist at Start. The handler stays registered until
            // OnDestroy.
            PlayerController.Instance.Events.RegisterEventHandler<BurrowStateEvent>(OnPlayerBurrowStateEvent);

            if (PlayerController.Instance.IsBurrowing)
            {
                gameObject.layer = LayerMask.NameToLayer(PlayerBurrowMotor.BurrowCollisionLayer);
            }
            else
            {
                gameObject.layer = LayerMask.NameToLayer(PlayerBurrowMotor.NonBurrowCollisionLayer);
            }
        }

        void OnPlayerBurrowStateEvent(BurrowStateEvent e)
        {
            // Only the successful begin and end events switch layers; every other burrow event
            // type is ignored.
            if (e.StateEventType == BurrowStateEvent.BurrowStateEventType.BurrowSuccessfullyBegan)
            {
                gameObject.layer = LayerMask.NameToLayer(PlayerBurrowMotor.BurrowCollisionLayer);
                OnPlayerBurrow();
            }
            else if (e.StateEventType == BurrowStateEvent.BurrowStateEventType.BurrowSuccessfullyEnded)
            {
                gameObject.layer = LayerMask.NameToLayer(PlayerBurrowMotor.NonBurrowCollisionLayer);
                OnPlayerUnburrow();
            }
        }

        /// <summary>
        /// Virtual function called when player starts burrowing
        /// </summary>
        protected virtual void OnPlayerBurrow() { }

        /// <summary>
        /// Virtual function called when player stops burrowing
        /// </summary>
        protected virtual void OnPlayerUnburrow() { }

        new void OnDestroy()
        {
            // The player may already be gone during teardown, so the handler is removed only while
            // the instance still exists.
            if (this != null && PlayerController.Instance != null)
            {
                PlayerController.Instance.Events.RemoveEventHandler<BurrowStateEvent>(OnPlayerBurrowStateEvent);
            }
        }
    }
}
