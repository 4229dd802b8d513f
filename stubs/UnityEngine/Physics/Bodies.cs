// Stand-in for UnityEngine.Rigidbody, the colliders and CharacterController (Unity engine): bodies move by velocity and gravity, colliders have world bounds.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public bool useGravity = true;
        public bool isKinematic;
        public bool detectCollisions = true;
        public RigidbodyConstraints constraints;
        public Vector3 angularVelocity;
        Vector3 velocityField, addedVelocity, addedAngularVelocity;
        bool sleeping;

        public Vector3 velocity
        {
            get { return velocityField; }
            set { velocityField = value; sleeping = false; }
        }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        /// <summary>
        /// Always the transform's position in this stub, whereas Unity uses the body's center of
        /// mass, which can sit away from the pivot. So torques from AddForceAtPosition and point
        /// velocities are measured from the pivot here.
        /// </summary>
        public Vector3 worldCenterOfMass
        {
            get { return transform.position; }
        }

        /// <summary>
        /// Moves the transform at once, whereas Unity moves a body given to MovePosition during the
        /// next physics step.
        /// </summary>
        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            transform.rotation = rot;
        }

        public bool IsSleeping()
        {
            return sleeping;
        }

        public void WakeUp()
        {
            sleeping = false;
        }

        // Forces wait for the next step, as in Unity; Force and Acceleration act over one fixed step.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            addedVelocity += Change(force, mode);
            sleeping = false;
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            // Torque is divided by mass just like a force, where Unity divides by the inertia
            // tensor, so spin rates here differ from Unity's.
            addedAngularVelocity += Change(torque, mode);
            sleeping = false;
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            AddTorque(transform.TransformDirection(torque), mode);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 away = transform.position - (explosionPosition - Vector3.up * upwardsModifier);
            float distance = away.magnitude;
            if (explosionRadius <= 0f || distance <= explosionRadius)
            {
                float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
                AddForce((distance > 0f ? away / distance : Vector3.up) * explosionForce * falloff, mode);
            }
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);
        }

        Vector3 Change(Vector3 amount, ForceMode mode)
        {
            float perMass = mode == ForceMode.Force || mode == ForceMode.Impulse ? 1f / mass : 1f;
            return amount * perMass * (mode == ForceMode.Force || mode == ForceMode.Acceleration ? Time.fixedDeltaTime : 1f);
        }

        internal void Step(float dt)
        {
            if (isKinematic)
            {
                addedVelocity = addedAngularVelocity = Vector3.zero;
                return;
            }
            Vector3 v = velocity + addedVelocity + (useGravity ? Physics.gravity * dt : Vector3.zero);
            velocity = Freeze(v * Mathf.Clamp01(1f - drag * dt), 0);
            // No angular drag is applied, unlike Unity, whose bodies lose spin by their
            // angularDrag each step.
            angularVelocity = Freeze(angularVelocity + addedAngularVelocity, 3);
            addedVelocity = addedAngularVelocity = Vector3.zero;
            transform.position += velocity * dt;
            if (angularVelocity != Vector3.zero)
            {
                transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity.normalized) * transform.rotation;
            }
            sleeping = velocity == Vector3.zero && angularVelocity == Vector3.zero;
        }

        Vector3 Freeze(Vector3 v, int shift)
        {
            int c = (int)constraints >> shift;
            return new Vector3((c & 2) != 0 ? 0f : v.x, (c & 4) != 0 ? 0f : v.y, (c & 8) != 0 ? 0f : v.z);
        }
    }

    public class Collider : Component
    {
        public bool isTrigger;
        public PhysicMaterial sharedMaterial;

        public bool enabled { get; set; } = true;

        public Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            return Physics.Clamp(position, bounds);
        }

        /// <summary>
        /// Tests against the axis-aligned bounds box rather than the collider's real shape, so a
        /// sphere, capsule or rotated box is hit at its box corners where Unity would miss.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Cast(ray.origin, ray.direction, 0f, maxDistance, out hitInfo);
        }

        internal bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, out RaycastHit hit)
        {
            float distance;
            Vector3 normal;
            bool found = Physics.Cast(bounds, origin, direction, radius, maxDistance, out distance, out normal);
            hit = new RaycastHit { point = origin + direction.normalized * distance - normal * radius, normal = normal, distance = distance, collider = this };
            return found;
        }

        internal Bounds Capsule(Vector3 center, float radius, float height)
        {
            return Physics.Box(transform.TransformPoint, center, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get { return Physics.Box(transform.TransformPoint, center, size); }
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
                return new Bounds(transform.TransformPoint(center), Vector3.one * (r * 2f));
            }
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;

        public override Bounds bounds
        {
            get { return Capsule(center, radius, height); }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;

        public override Bounds bounds
        {
            get { return sharedMesh == null ? base.bounds : Physics.Box(transform.TransformPoint, sharedMesh.bounds.center, sharedMesh.bounds.size); }
        }
    }

    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;

        public bool isGrounded { get; private set; }

        public override Bounds bounds
        {
            get { return Capsule(center, radius, height); }
        }

        // Moves axis by axis (up/down first), stopping at the faces of solid colliders that the move would enter.
        public CollisionFlags Move(Vector3 motion)
        {
            // Unity's slope limit, step offset and skin width have no counterpart here, and the
            // capsule acts as its axis-aligned box.
            var flags = CollisionFlags.None;
            var hits = new List<ControllerColliderHit>();
            Collider[] solids = Object.FindObjectsOfType<Collider>()
                .Where(c => c.enabled && !c.isTrigger && !c.transform.IsChildOf(transform) && !Physics.Ignored(this, c)).ToArray();
            foreach (Vector3 axis in new[] { Vector3.up, Vector3.right, Vector3.forward })
            {
                float move = Vector3.Dot(motion, axis);
                Bounds from = bounds;
                foreach (Collider c in solids)
                {
                    Bounds to = new Bounds(from.center + axis * move, from.size), other = c.bounds;
                    if (move == 0f || !Overlap(to, other) || Overlap(from, other))
                    {
                        continue;
                    }
                    move = move > 0f ? Vector3.Dot(other.min - from.max, axis) : Vector3.Dot(other.max - from.min, axis);
                    Vector3 normal = axis * -Mathf.Sign(Vector3.Dot(motion, axis));
                    flags |= axis != Vector3.up ? CollisionFlags.Sides : normal.y > 0f ? CollisionFlags.Below : CollisionFlags.Above;
                    hits.Add(new ControllerColliderHit(this, c, Physics.Clamp(from.center, other), normal));
                }
                transform.position += axis * move;
            }
            isGrounded = (flags & CollisionFlags.Below) != 0;
            foreach (ControllerColliderHit hit in hits)
            {
                gameObject.SendEngineMessage("OnControllerColliderHit", hit);
            }
            return flags;
        }

        static bool Overlap(Bounds a, Bounds b)
        {
            Vector3 gap = Vector3.Min(a.max, b.max) - Vector3.Max(a.min, b.min);
            return gap.x > 1e-4f && gap.y > 1e-4f && gap.z > 1e-4f;
        }
    }
}
