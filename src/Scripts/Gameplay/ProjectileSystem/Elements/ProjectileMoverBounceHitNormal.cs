/*
 * Makes a projectile that survives a collision bounce off the surface by reflecting its velocity
 * about the hit normal.
 */
using UnityEngine;
using Melbetix.Unity.ProjectileSystem;
using Melbetix.Unity;


namespace Melbetix.SuperLucky.Gameplay.ProjectileSystem {
    public class ProjectileMoverBounceHitNormal : Element {
        void Start() {
            this.Events.RegisterEventHandler<Melbetix.Unity.ProjectileSystem.Projectile.CollisionStayAliveEvent>(OnCollisionStayAlive);
        }

        // right now this doesn't support bounce amounts
        void OnCollisionStayAlive(Projectile.CollisionStayAliveEvent e) {
            Projectile proj = GetComponent<Projectile>();
            if (proj != null) {
                // Example: velocity (1, -1, 0) against a floor normal (0, 1, 0) becomes (1, 1, 0),
                // keeping its speed.
                proj.Velocity = Vector3.Reflect(proj.Velocity, e.HitNormal);
            }
        }

    }
}
