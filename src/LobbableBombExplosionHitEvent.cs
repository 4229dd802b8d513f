/*
 * A read-only record of a position and the collider hit there, both fixed at construction.
 */
using UnityEngine;

using Melbetix.Unity;

public class LobbableBombExplosionHitEvent
{
    public LobbableBombExplosionHitEvent(Vector3 position, Collider hitCollider)
    {
        Position = position;
        HitCollider = hitCollider;
    }

    public Vector3 Position { get; private set; }
    public Collider HitCollider { get; private set; }
}
