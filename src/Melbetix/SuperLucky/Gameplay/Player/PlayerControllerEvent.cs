/*
 * Defines the event objects the player controller sends about itself. The attempting events derive
 * from PlayerControllerEvent, so a listener can call Cancel and the sender can check IsCancelled
 * after dispatch. The action-state, warp, stomp, bonk and direction events are plain notices that
 * offer no way to answer. ForceDirectionChangeEvent carries only a rotation and no controller.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Player
{
    // Base of the requests the player sends before acting; a receiver may cancel them.
    public class PlayerControllerEvent
    {
        public PlayerController Controller { get; private set; }
        public bool IsCancelled { get; private set; }

        public PlayerControllerEvent(PlayerController controller)
        {
            Controller = controller;
        }

        /// <summary>
        /// Cancelling is one-way, with no method to undo it. Once any listener cancels, the request
        /// stays cancelled whatever later listeners do.
        /// </summary>
        public void Cancel()
        {
            IsCancelled = true;
        }
    }

    /// <summary>
    /// Carries the jump type being attempted, so a listener can cancel some kinds of jump and let
    /// others through.
    /// </summary>
    public class PlayerControllerAttemptingJumpEvent : PlayerControllerEvent
    {
        public PlayerJumpType AttemptedJumpTyped { get; private set; }

        public PlayerControllerAttemptingJumpEvent(PlayerController controller, PlayerJumpType jumpType) : base(controller)
        {
            AttemptedJumpTyped = jumpType;
        }
    }

    /// <summary>
    /// Carries nothing beyond the controller. A listener can only let the burrow attempt through or
    /// cancel it.
    /// </summary>
    public class PlayerControllerAttemptingBurrowEvent : PlayerControllerEvent
    {
        public PlayerControllerAttemptingBurrowEvent(PlayerController controller) : base(controller)
        {
        }
    }

    /// <summary>
    /// This event cannot be cancelled. It gives only the new state, not the previous one.
    /// </summary>
    public class PlayerControllerActionStateChangeEvent
    {
        public PlayerController Controller { get; private set; }
        public PlayerActionState CurrentState { get; private set; }

        public PlayerControllerActionStateChangeEvent(PlayerController controller, PlayerActionState current)
        {
            Controller = controller;
            CurrentState = current;
        }
    }

    public class PlayerWarpEvent
    {
        public PlayerController Controller { get; private set; }
        public bool WarpCamera { get; private set; }

        public PlayerWarpEvent(PlayerController controller, bool warpCamera)
        {
            Controller = controller;
            WarpCamera = warpCamera;
        }
    }

    public class PlayerStompEvent
    {
        public PlayerController Controller { get; private set; }
        public bool IsTailSwipe { get; private set; }

        /// <summary>
        /// IsTailSwipe is stored as given, letting one event class report both stomp-type and
        /// tail-swipe contacts.
        /// </summary>
        public PlayerStompEvent(PlayerController controller, bool isTailSwipe)
        {
            Controller = controller;
            IsTailSwipe = isTailSwipe;
        }
    }

    public class PlayerBonkEvent
    {
        public PlayerController Controller { get; private set; }

        public PlayerBonkEvent(PlayerController controller)
        {
            Controller = controller;
        }
    }

    public class ForceDirectionChangeEvent
    {
        public Quaternion Rotation { get; private set; }

        public ForceDirectionChangeEvent(Quaternion rotation)
        {
            Rotation = rotation;
        }
    }
}
