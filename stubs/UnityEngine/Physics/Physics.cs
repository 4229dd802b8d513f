// Stand-in for UnityEngine.Physics and its query and contact types (Unity engine): bounds-based queries and trigger/collision messages, no solver.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezePosition = 14,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }

    /// <summary>
    /// Holds no friction or bounciness, unlike Unity's PhysicMaterial, and no code in these classes
    /// reads sharedMaterial.
    /// </summary>
    public class PhysicMaterial : Object
    {
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;

        public Collider collider { get; internal set; }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }

        public Rigidbody rigidbody
        {
            get { return collider != null ? collider.attachedRigidbody : null; }
        }
    }

    public struct ContactPoint
    {
        internal ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider)
        {
            this.point = point;
            this.normal = normal;
            this.thisCollider = thisCollider;
            this.otherCollider = otherCollider;
        }

        public Vector3 point { get; }
        public Vector3 normal { get; }
        public Collider thisCollider { get; }
        public Collider otherCollider { get; }
    }

    public class Collision
    {
        // What `self` sees of its contact with `other`; the normal points from other towards self.
        internal Collision(Collider self, Collider other, bool touching)
        {
            collider = other;
            rigidbody = other.attachedRigidbody;
            Rigidbody own = self.attachedRigidbody;
            relativeVelocity = (rigidbody != null ? rigidbody.velocity : Vector3.zero) - (own != null ? own.velocity : Vector3.zero);
            contacts = new ContactPoint[0];
            if (touching)
            {
                Vector3 normal;
                Vector3 point = Physics.Contact(self.bounds, other.bounds, out normal);
                contacts = new[] { new ContactPoint(point, normal, self, other) };
                Rigidbody body = own != null && !own.isKinematic ? own : rigidbody;
                // Unity reports the impulse its solver applied, whereas this stub estimates it as
                // the closing speed along the normal times one body's mass.
                impulse = normal * Mathf.Max(0f, Vector3.Dot(relativeVelocity, normal)) * (body != null ? body.mass : 1f);
            }
        }

        public Collider collider { get; }
        public Rigidbody rigidbody { get; }
        public Vector3 relativeVelocity { get; }
        public Vector3 impulse { get; }
        public ContactPoint[] contacts { get; }

        public Transform transform
        {
            get { return rigidbody != null ? rigidbody.transform : collider.transform; }
        }

        public GameObject gameObject
        {
            get { return transform.gameObject; }
        }
    }

    public class ControllerColliderHit
    {
        internal ControllerColliderHit(CharacterController controller, Collider collider, Vector3 point, Vector3 normal)
        {
            this.controller = controller;
            this.collider = collider;
            this.point = point;
            this.normal = normal;
        }

        public CharacterController controller { get; }
        public Collider collider { get; }
        public Vector3 point { get; }
        public Vector3 normal { get; }

        public Rigidbody rigidbody
        {
            get { return collider.attachedRigidbody; }
        }
    }

    public static class Physics
    {
        public const int AllLayers = -1;
        const int DefaultRaycastLayers = -5;
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static readonly bool[,] ignoredLayers = new bool[32, 32];
        static Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore)
            {
                ignored.Add(Pair(collider1, collider2));
            }
            else
            {
                ignored.Remove(Pair(collider1, collider2));
            }
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            ignoredLayers[layer1, layer2] = ignoredLayers[layer2, layer1] = ignore;
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return ignoredLayers[layer1, layer2];
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return Raycast(origin, direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] hits = Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        /// <summary>
        /// Hits come back nearest first here, whereas Unity's RaycastAll does not promise any
        /// order.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction), results);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] hits = Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Measures to each collider's bounds box rather than its shape, so the corners of that
            // box count as inside the sphere.
            return Query(layerMask, queryTriggerInteraction).Where(c => (Clamp(position, c.bounds) - position).sqrMagnitude <= radius * radius).ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(OverlapSphere(position, radius, layerMask, queryTriggerInteraction), results);
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // A rotated query box is widened to its axis-aligned world box, so it can report
            // colliders that Unity's oriented box would not touch.
            Bounds box = Box(p => center + orientation * p, Vector3.zero, halfExtents * 2f);
            return Query(layerMask, queryTriggerInteraction).Where(c => c.bounds.Intersects(box)).ToArray();
        }

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(OverlapBox(center, halfExtents, orientation, layerMask, queryTriggerInteraction), results);
        }

        // One fixed step: bodies move, then trigger/collision messages go where collider bounds meet.
        public static void Simulate(float step)
        {
            // Bodies step one at a time and pass through each other, since contacts change no
            // velocity, whereas Unity's solver would push them apart.
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                body.Step(step);
            }
            Collider[] colliders = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToArray();
            Bounds[] boxes = colliders.Select(c => c.bounds).ToArray();
            var now = new Dictionary<(Collider, Collider), bool>();
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    bool trigger = a.isTrigger || b.isTrigger;
                    // Pairs count as touching as soon as their axis-aligned bounds meet, so round
                    // or rotated colliders get Enter messages before their shapes would touch in
                    // Unity.
                    if (boxes[i].Intersects(boxes[j]) && Reports(a, b, trigger))
                    {
                        now[Pair(a, b)] = trigger;
                    }
                }
            }
            foreach (var pair in now)
            {
                Send(pair.Key, pair.Value, touching.ContainsKey(pair.Key) ? "Stay" : "Enter");
            }
            foreach (var pair in touching.Where(p => !now.ContainsKey(p.Key)).ToArray())
            {
                Send(pair.Key, pair.Value, "Exit");
            }
            touching = now;
        }

        // Unity's rules: triggers need a body (or a character controller) on one side, collisions a non-kinematic body.
        static bool Reports(Collider a, Collider b, bool trigger)
        {
            Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
            if ((ra != null && (ra == rb || !ra.detectCollisions)) || (rb != null && !rb.detectCollisions) || Ignored(a, b))
            {
                return false;
            }
            return trigger ? ra != null || rb != null || a is CharacterController || b is CharacterController
                : (ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic);
        }

        internal static bool Ignored(Collider a, Collider b)
        {
            return ignored.Contains(Pair(a, b)) || ignoredLayers[a.gameObject.layer, b.gameObject.layer];
        }

        static void Send((Collider, Collider) pair, bool trigger, string phase)
        {
            Notify(pair.Item1, pair.Item2, trigger, phase);
            Notify(pair.Item2, pair.Item1, trigger, phase);
        }

        static void Notify(Collider self, Collider other, bool trigger, string phase)
        {
            if (self == null)
            {
                return;
            }
            string message = (trigger ? "OnTrigger" : "OnCollision") + phase;
            object arg = trigger ? (object)other : new Collision(self, other, phase != "Exit");
            self.gameObject.SendEngineMessage(message, arg);
            Rigidbody body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject)
            {
                body.gameObject.SendEngineMessage(message, arg);
            }
        }

        static (Collider, Collider) Pair(Collider a, Collider b)
        {
            return a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
        }

        static IEnumerable<Collider> Query(int layerMask, QueryTriggerInteraction triggers)
        {
            return Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0
                && !(c.isTrigger && triggers == QueryTriggerInteraction.Ignore));
        }

        static RaycastHit[] Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Query(layerMask, triggers))
            {
                RaycastHit hit;
                if (c.Cast(origin, direction, radius, maxDistance, out hit))
                {
                    hits.Add(hit);
                }
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static int Fill<T>(T[] found, T[] results)
        {
            int n = Mathf.Min(found.Length, results.Length);
            System.Array.Copy(found, results, n);
            return n;
        }

        // Casts a ray (or a sphere of the given radius) against a box; a ray that starts inside the box does not hit it, as in Unity.
        internal static bool Cast(Bounds box, Vector3 origin, Vector3 direction, float radius, float maxDistance, out float distance, out Vector3 normal)
        {
            // Growing the box by the radius on every axis gives it square corners, so a sphere
            // cast near an edge can hit where Unity's rounded sweep passes by.
            box = new Bounds(box.center, box.size + Vector3.one * (radius * 2f));
            float[] o = A(origin), d = A(direction.normalized), min = A(box.min), max = A(box.max), n = new float[3];
            float exit = float.PositiveInfinity;
            distance = 0f;
            normal = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Mathf.Abs(d[axis]) < 1e-8f)
                {
                    if (o[axis] < min[axis] || o[axis] > max[axis])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (min[axis] - o[axis]) / d[axis], t2 = (max[axis] - o[axis]) / d[axis];
                if (Mathf.Min(t1, t2) > distance)
                {
                    distance = Mathf.Min(t1, t2);
                    n = new float[3];
                    n[axis] = d[axis] > 0f ? -1f : 1f;
                }
                exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            }
            normal = new Vector3(n[0], n[1], n[2]);
            return normal != Vector3.zero && distance <= exit && distance <= maxDistance;
        }

        // The middle of the overlap of two boxes, and the normal (from b towards a) along the axis of least overlap.
        internal static Vector3 Contact(Bounds a, Bounds b, out Vector3 normal)
        {
            Vector3 min = Vector3.Max(a.min, b.min), max = Vector3.Min(a.max, b.max), overlap = max - min, away = a.center - b.center;
            normal = overlap.x <= overlap.y && overlap.x <= overlap.z ? new Vector3(Mathf.Sign(away.x), 0f, 0f)
                : overlap.y <= overlap.z ? new Vector3(0f, Mathf.Sign(away.y), 0f) : new Vector3(0f, 0f, Mathf.Sign(away.z));
            return (min + max) * 0.5f;
        }

        static float[] A(Vector3 v)
        {
            return new[] { v.x, v.y, v.z };
        }

        internal static Vector3 Clamp(Vector3 p, Bounds box)
        {
            return Vector3.Max(box.min, Vector3.Min(box.max, p));
        }

        // The world box around a local box.
        internal static Bounds Box(System.Func<Vector3, Vector3> toWorld, Vector3 center, Vector3 size)
        {
            var box = new Bounds(toWorld(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                box.Encapsulate(toWorld(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1))));
            }
            return box;
        }
    }
}
