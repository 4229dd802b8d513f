/*
 * Describes a bounce as an interaction event that holds a normal launch velocity and a strong one,
 * plus flags for how the receiver should apply them. One constructor derives both velocities from
 * target distances along a normal. The other takes a velocity directly and scales it for the
 * strong variant.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Physics;
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
    using Physics = UnityEngine.Physics;
    public class BounceInteractionEvent : InteractionEvent
    {
        public Vector3 Normal { get; private set; }
        public Vector3 Force { get; set; }
        public Vector3 StrongForce { get; set; }
        public float BounceDistance;
        public float StrongBounceDistance;
        public float DelayGravity;
        public bool AcceptedStrongBounce;
        public bool OverrideHorizontalVelocity { get; private set; }
        public PlayerJumpType JumpType { get; set; }

        /// <summary>
        /// Used only by the velocity constructor. For example, a velocity of (0,10,0) gives a
        /// StrongForce of (0,12,0).
        /// </summary>
        private float _defaultStrongForceModifier = 1.2f;

        public BounceInteractionEvent(Component source, Vector3 normal, float bounceDistance, float strongBounceDistance, bool overrideHorizontalVelocity = false, PlayerJumpType jumpType = PlayerJumpType.PlatformBounce, float delayGravity = 0) : base(source)
        {
            Normal = normal;
            BounceDistance = bounceDistance;
            StrongBounceDistance = strongBounceDistance;
            // Gravity's y is negated so Ballistics receives a positive magnitude when gravity
            // points down. The resulting speed is then directed along the normal.
            Force = Ballistics.CalculateVerticalSpeed(bounceDistance, -Physics.gravity.y) * normal;
            StrongForce = Ballistics.CalculateVerticalSpeed(strongBounceDistance, -Physics.gravity.y) * normal;
            OverrideHorizontalVelocity = overrideHorizontalVelocity;
            DelayGravity = delayGravity;
            JumpType = jumpType;
        }

        /// <summary>
        /// Normal is the velocity's direction, and a zero velocity gives a zero normal.
        /// BounceDistance, StrongBounceDistance and DelayGravity stay at 0 here.
        /// </summary>
        public BounceInteractionEvent(Component source, Vector3 velocity, bool overrideHorizontalVelocity = false, PlayerJumpType jumpType = PlayerJumpType.PlatformBounce) : base(source)
        {
            Force = velocity;
            StrongForce = velocity * _defaultStrongForceModifier;
            Normal = velocity.normalized;
            OverrideHorizontalVelocity = overrideHorizontalVelocity;
            JumpType = jumpType;
        }
        
    }
}
