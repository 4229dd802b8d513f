/*
 * Turns player stimuli into a BurrowInteractionEvent on its own Events. The stimuli are a
 * collision while the player burrow-dives, a bump burrow-state event, a burrow-exit event, and
 * trigger enter, stay or exit while the player burrows or dives. Each stimulus has its own switch,
 * and all of them share one cooldown timestamp, so any interaction blocks the others until the
 * cooldown has passed. Dive interactions can end the dive with a bounce either straight up or back
 * along the reversed velocity.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using static Melbetix.SuperLucky.Gameplay.Player.BurrowStateEvent;
using Melbetix.SuperLucky.Interactions;
using Melbetix.Unity.Utility;

using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Burrow
{
    public class BurrowInteractable : TriggerOnPlayerTrigger
    {
        [SerializeField]
        private bool _interactOnBurrowDive;
        [SerializeField]
        private bool _endDiveOnDiveInteract;
        [SerializeField]
        private bool _endDiveWithVerticalBounce;
        [SerializeField]
        private bool _interactOnBurrowBumpCollision;
        [SerializeField]
        private bool _interactOnBurrowExitJump;
        [SerializeField]
        private bool _interactOnPlayerEnter;
        [SerializeField]
        private bool _interactOnPlayerStay;
        [SerializeField]
        private bool _interactOnPlayerExit;
        [SerializeField]
        private float _cooldown;

        /// <summary>
        /// This holds the Time.time of the last interaction; zero means none yet.
        /// </summary>
        private float _lastInteractTime;

        /// <summary>
        /// This reports only the dive switch, not whether the dive is ended on interaction.
        /// </summary>
        public bool HandlesBurrowDiveEnd
        {
            get { return _interactOnBurrowDive; }
        }


        protected void Start()
        {
            Events.RegisterEventHandler<BurrowStateEvent>(OnBurrowStateEvent);
            Events.RegisterEventHandler<CollisionInteractionEvent>(OnCollisionInteractionEvent);
            Events.RegisterEventHandler<ExitBurrowInteractionEvent>(OnBurrowExitInteration);
        }

        /// <summary>
        /// This sets every switch except _endDiveWithVerticalBounce, which keeps its inspector
        /// value.
        /// </summary>
        public void InitializeStimuli(bool onDive, bool endDiveOnInteract, bool onBump, bool onExitJump, bool onPlayerTriggerEnter, bool onPlayerTriggerStay, bool onPlayerTriggerExit, float cooldown)
        {
            this._interactOnBurrowDive = onDive;
            this._endDiveOnDiveInteract = endDiveOnInteract;
            this._interactOnBurrowBumpCollision = onBump;
            this._interactOnBurrowExitJump = onExitJump;
            this._interactOnPlayerEnter = onPlayerTriggerEnter;
            this._interactOnPlayerStay = onPlayerTriggerStay;
            this._interactOnPlayerExit = onPlayerTriggerExit;
            this._cooldown = cooldown;
        }

        private void OnCollisionInteractionEvent(CollisionInteractionEvent e)
        {
            if (!IsOffInteractCooldown())
            {
                return;
            }

            // The collision path has no switch of its own; ShouldDiveInteract checks the dive
            // switch and may end the dive before the event is sent.
            bool didInteract = (ShouldDiveInteract(e.Player));

            if (!didInteract)
            {
                return;
            }

            _lastInteractTime = Time.time;
            Events.SendEvent(new BurrowInteractionEvent(this));
        }


        protected virtual void OnBurrowStateEvent(BurrowStateEvent e)
        {
            // The this != null check uses Unity's destroyed-object equality, so a handler that is
            // still registered on a destroyed component does nothing. Only Bump state events
            // count.
            if (this != null && PlayerController.Instance != null && _interactOnBurrowBumpCollision && e.StateEventType == BurrowStateEventType.Bump && IsOffInteractCooldown())
            {
                _lastInteractTime = Time.time;
                e.Accept();
                Events.SendEvent(new BurrowInteractionEvent(this));
            }
        }

        private void OnBurrowExitInteration(ExitBurrowInteractionEvent exitEvent)
        {
            if (!_interactOnBurrowExitJump)
            {
                return;
            }

            if (!IsOffInteractCooldown())
            {
                return;
            }

            _lastInteractTime = Time.time;
            Events.SendEvent(new BurrowInteractionEvent(this));
        }

        private bool IsOffInteractCooldown()
        {
            // A zero timestamp counts as never, so the first interaction always passes. Example:
            // with cooldown 2 and a last interaction at 10, a check at 12.0 fails (12 < 12 is
            // false) but one at 12.01 passes. With cooldown 0, a second interaction in the same
            // frame is still blocked. An interaction at exactly Time.time 0 leaves the timestamp
            // looking like none.
            bool isOffCooldown = (MathUtility.IsZero(_lastInteractTime) || _lastInteractTime + _cooldown < Time.time);
            if (!isOffCooldown)
            { 
                 return false;
            }

            return true;
        }


        protected override void OnPlayerEnter(PlayerController player)
        {
            if (!IsOffInteractCooldown())
            {
                return;
            }

            if (!_interactOnPlayerEnter)
            {
                return;
            }

            // Because of short-circuiting, a player who is already burrowing interacts without
            // ShouldDiveInteract running, so no dive is ended on that path.
            bool didInteract = (player.IsBurrowing || ShouldDiveInteract(player));

            if (!didInteract)
            {
                return;
            }

            _lastInteractTime = Time.time;
            Events.SendEvent(new BurrowInteractionEvent(this));
        }

        protected bool ShouldDiveInteract(PlayerController player)
        {          
            // A null player, a player not diving, or the dive switch being off all return false
            // with no side effect.
            bool didInteract = (player != null && player.IsBurrowDiving && _interactOnBurrowDive);

            if (didInteract)
            {
                if (_endDiveOnDiveInteract)
                {
                    // The vertical bounce is Vector3.up; otherwise the bounce is the reversed unit
                    // velocity, which is a zero vector when the player is not moving.
                    Vector3 bounce = _endDiveWithVerticalBounce ? Vector3.up : -1.0f * player.Velocity.normalized;
                    player.EndBurrowDive(bounce);
                }

                return true;
            }

            return false;
        }

        protected override void OnPlayerExit(PlayerController player)
        {
            if (!IsOffInteractCooldown())
            {
                return;
            }

            if (!_interactOnPlayerExit)
            {
                return;
            }

            // The exit stimulus applies the same burrowing-or-diving test as enter.
            bool didInteract = (player.IsBurrowing || ShouldDiveInteract(player));

            if (!didInteract)
            {
                return;
            }

            _lastInteractTime = Time.time;
            Events.SendEvent(new BurrowInteractionEvent(this));
        }

        protected override void OnPlayerStay(PlayerController player)
        {
            if (!IsOffInteractCooldown())
            {
                return;
            }

            if (!_interactOnPlayerStay)
            {
                return;
            }

            // Stay can fire repeatedly while the player remains inside, at most once per cooldown
            // period.
            bool didInteract = (player.IsBurrowing || ShouldDiveInteract(player));

            if (!didInteract)
            {
                return;
            }

            _lastInteractTime = Time.time;
            Events.SendEvent(new BurrowInteractionEvent(this));
        }

    }
}
