/*
 * Builds hit events for a ball's trigger contacts, carrying the ball, its current position, the
 * collider touched and whether collectable pickups are allowed, unless the ball moves too slowly.
 */
using UnityEngine;

using Melbetix.Unity;

public class BallHitEvent
{
    public BallHitEvent(Transform ball, Vector3 position, Collider hitCollider, bool allowCollectablePickups)
    {
        Ball = ball;
        Position = position;
        HitCollider = hitCollider;
        AllowCollectablePickups = allowCollectablePickups;
    }

    public Transform Ball { get; private set; }
    public Vector3 Position { get; private set; }
    public Collider HitCollider { get; private set; }
    public bool AllowCollectablePickups { get; private set; }
}

public class BallEventEmitter : EmitEventOnTrigger<BallHitEvent>
{
    public float MinimumSpeedForEvent;
    public bool AllowCollectablePickups = true;

    public override BallHitEvent GenerateEvent(Collider other)
    {
        if (MinimumSpeedForEvent > 0f)
        {
            var ballBody = GetComponent<Rigidbody>();
            if (ballBody != null)
            {
                // The squared comparison avoids a square root. With a minimum of 3, a velocity of
                // (2, 2, 0) gives 8 < 9 and yields null. A minimum of zero or less, or no
                // Rigidbody, skips the check.
                if (ballBody.velocity.sqrMagnitude < MinimumSpeedForEvent * MinimumSpeedForEvent)
                {
                    return null;
                }
            }
        }

        return new BallHitEvent(transform, transform.position, other, AllowCollectablePickups);
    }
}
