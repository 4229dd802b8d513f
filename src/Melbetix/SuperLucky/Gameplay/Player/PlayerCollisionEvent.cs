/*
 * Describes one player contact and lets receivers answer through the same instance. The sender
 * reads the flags back afterwards, as the tail swipe does with ImpactReceived. IsLethal and
 * ImpactReceived only ever go from false to true, so a single receiver setting either one is
 * enough.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Player
{
    public enum PlayerCollisionType
    {
        Body,
        Melee,
        TailSwipe,
        Stomp
    }

    // Sent to an object the player runs into or hits; the receiver can make the hit lethal or take the impact.
    public class PlayerCollisionEvent
    {
        public PlayerController Controller { get; private set; }
        public Collider Other { get; private set; }
        public PlayerCollisionType CollisionType { get; private set; }
        public Vector3 HitNormal { get; private set; }
        public Vector3 MoveDirection { get; private set; }
        public bool HasMoveDirection { get; private set; }
        public bool IsLethal { get; private set; }
        public bool ImpactReceived { get; private set; }

        public PlayerCollisionEvent(PlayerController controller, Collider other, PlayerCollisionType collisionType, Vector3 hitNormal, Vector3 moveDirection)
        {
            Controller = controller;
            Other = other;
            CollisionType = collisionType;
            HitNormal = hitNormal;
            MoveDirection = moveDirection;
            // HasMoveDirection is false for a zero direction. Vector3's == is approximate, so an
            // almost-zero vector also counts as no direction.
            HasMoveDirection = moveDirection != Vector3.zero;
        }

        public void MakeLethal()
        {
            IsLethal = true;
        }

        public void ReceiveImpact()
        {
            ImpactReceived = true;
        }
    }
}
