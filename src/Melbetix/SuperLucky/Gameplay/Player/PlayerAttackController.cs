/*
 * Swipe gathers colliders in a sphere around the player and skips the player's own. It then sends
 * each distinct object's LocalEvents three events in a fixed order: a collision, a swipe
 * interaction and a trigger. It returns how many of those collision events a receiver marked as an
 * impact. The PlayerController is found lazily on the same object and cached. IsStomping only
 * reads its action state.
 */
using System.Collections.Generic;
using Melbetix.Events;
using Melbetix.SuperLucky.Interactions;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Player
{
    // The player's attacks: the tail swipe hits everything around the player once; stomping is read from the player.
    public class PlayerAttackController : MonoBehaviour
    {
        public float TailSwipeRadius = 1.5f;
        public float TailSwipeDuration = 0.35f;
        public float TailSwipeSmashSpeed = 15f;
        public float TailSwipeNoTargetSpeed = 8f;
        public float TailSwipeStunDuration = 2f;
        public int TailSwipeDamage = 1;

        private PlayerController _player;

        /// <summary>
        /// The controller is looked up on first use, so Swipe and IsStomping work even if called
        /// before this component initializes. While no controller is found, the lookup runs again
        /// on each access.
        /// </summary>
        private PlayerController Player
        {
            get
            {
                if (_player == null)
                {
                    _player = GetComponent<PlayerController>();
                }
                return _player;
            }
        }

        public bool IsStomping
        {
            get { return Player != null && Player.ActionState == PlayerActionState.Stomping; }
        }

        public int Swipe(Vector3 direction)
        {
            var player = Player;
            // The center is half a unit above the pivot. With the default radius of 1.5, the
            // sphere reaches from 1.0 below the pivot to 2.0 above it.
            Vector3 center = transform.position + Vector3.up * 0.5f;
            var colliders = UnityEngine.Physics.OverlapSphere(center, TailSwipeRadius);
            var targeted = new List<GameObject>();
            var reached = new List<LocalEvents>();
            int impacts = 0;
            for (int i = 0; i < colliders.Length; i++)
            {
                var other = colliders[i];
                // Skipping children of this transform keeps the swipe from hitting the player's
                // own colliders.
                if (other == null || other.transform.IsChildOf(transform))
                {
                    continue;
                }
                var events = other.FindLocalEvents();
                // Several colliders can resolve to one LocalEvents, and the reached list makes
                // that receiver get a single set of events per swipe. Colliders with no
                // LocalEvents are ignored.
                if (events == null || reached.Contains(events))
                {
                    continue;
                }
                reached.Add(events);
                // The normal points from the hit object's bounds center toward the swipe center.
                Vector3 normal = (center - other.bounds.center).normalized;
                var hit = new PlayerCollisionEvent(player, other, PlayerCollisionType.TailSwipe, normal, direction);
                events.Events.SendEvent(hit);
                // The swipe carries the current combo, or 0 without a controller. The same
                // targeted list is passed to every receiver in this swipe.
                events.Events.SendEvent(new SwipeInteractionEvent(player, other, TailSwipeDamage, player != null ? player.Combo : 0, direction,
                    TailSwipeSmashSpeed, TailSwipeNoTargetSpeed, null, targeted, false));
                events.Events.SendEvent(new PlayerTriggerEvent(player, other, true));
                // Only the collision event is checked, so an object counts only if a receiver
                // called ReceiveImpact on it. For example, three objects reached with two of them
                // calling it returns 2.
                if (hit.ImpactReceived)
                {
                    impacts++;
                }
            }
            return impacts;
        }
    }
}
