// Stand-in for the Unity engine: its plainest physics, written from what the game's scripts call.
// Bodies fall and take forces, rest on static colliders, raise trigger messages and stop rays;
// colliders are measured as boxes along the axes, and no rotation is simulated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    [Flags]
    public enum RigidbodyConstraints { None = 0, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64 }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public bool useGravity = true;
        public Vector3 linearVelocity;
        public float linearDamping;
        public float angularDamping;
        /// <summary>
        /// Constraints and angular damping are stored but never applied in this stub. Unity applies
        /// both, and its constraint flags also include position freezing.
        /// </summary>
        public RigidbodyConstraints constraints;
        Vector3 acceleration, velocityChange;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: acceleration += force / mass; break;
                case ForceMode.Acceleration: acceleration += force; break;
                case ForceMode.Impulse: velocityChange += force / mass; break;
                default: velocityChange += force; break;
            }
        }

        internal void Step(float dt)
        {
            if (useGravity) linearVelocity += Physics.gravity * dt;
            linearVelocity += acceleration * dt + velocityChange;
            acceleration = velocityChange = Vector3.zero;
            linearVelocity *= 1f / (1f + linearDamping * dt);
            transform.position += linearVelocity * dt;
        }
    }

    public class Collider : Component
    {
        public bool isTrigger;
        public Vector3 center;

        internal virtual Vector3 Extents => Vector3.zero;
        internal Vector3 Min => transform.position + center - Extents;
        internal Vector3 Max => transform.position + center + Extents;

        internal bool Overlaps(Collider other) =>
            Min.x < other.Max.x && Max.x > other.Min.x && Min.y < other.Max.y && Max.y > other.Min.y && Min.z < other.Max.z && Max.z > other.Min.z;

        internal bool Holds(Vector3 p) =>
            p.x >= Min.x && p.x <= Max.x && p.y >= Min.y && p.y <= Max.y && p.z >= Min.z && p.z <= Max.z;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = new Vector3(1, 1, 1);
        internal override Vector3 Extents => size / 2f;
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        /// <summary>
        /// The sphere is tested as the box around it, and transform scale is ignored in this stub.
        /// Unity uses the true sphere, scaled by the transform.
        /// </summary>
        internal override Vector3 Extents => new Vector3(radius, radius, radius);
    }

    public struct LayerMask
    {
        int mask;
        public static implicit operator int(LayerMask layerMask) => layerMask.mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { mask = mask };
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public float distance;
        public Vector3 point;
        public Collider collider;
    }

    public static class Physics
    {
        /// <summary>
        /// Gravity is fixed in this stub. In Unity it is a settable property.
        /// </summary>
        public static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);
        internal static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static List<Collider> Colliders() => Engine.Objects.SelectMany(o => o.GetComponents<Collider>()).ToList();
        static bool HasBody(Collider c) => c.GetComponent<Rigidbody>() != null;

        /// <summary>Moves the bodies, sets them on static colliders, then tells of triggers met and left.</summary>
        internal static void Step(float dt)
        {
            var colliders = Colliders();
            foreach (var body in Engine.Objects.SelectMany(o => o.GetComponents<Rigidbody>()).ToList())
            {
                body.Step(dt);
                var own = body.GetComponent<Collider>();
                if (own == null || own.isTrigger) continue;
                foreach (var ground in colliders.Where(c => !c.isTrigger && !HasBody(c) && own.Overlaps(c)))
                {
                    // Any overlap lifts the body onto the top of the static collider, with no
                    // sideways push and no OnCollision messages. Unity's contact solving pushes in
                    // any direction and sends those messages.
                    body.transform.position += new Vector3(0, ground.Max.y - own.Min.y, 0);
                    if (body.linearVelocity.y < 0) body.linearVelocity.y = 0;
                }
            }
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if ((a.isTrigger || b.isTrigger) && (HasBody(a) || HasBody(b)) && a.Overlaps(b)) now.Add((a, b));
                }
            }
            foreach (var (a, b) in now.Where(p => !touching.Contains(p)).ToList()) Tell("OnTriggerEnter", a, b);
            foreach (var (a, b) in touching.Where(p => !now.Contains(p)).ToList()) Tell("OnTriggerExit", a, b);
            touching.Clear();
            touching.UnionWith(now);
        }

        static void Tell(string message, Collider a, Collider b)
        {
            foreach (var (to, other) in new[] { (a, b), (b, a) })
            {
                foreach (var behaviour in to.GetComponents<MonoBehaviour>().Where(Engine.IsLive)) Engine.Send(behaviour, message, other);
            }
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) => Raycast(origin, direction, out _, maxDistance);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance);

        /// <summary>The nearest non-trigger collider on the mask's layers; colliders holding the origin are passed over.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = -1)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            float nearest = maxDistance;
            bool found = false;
            // Triggers are always skipped here. Unity's raycasts hit triggers by default.
            foreach (var c in Colliders().Where(c => !c.isTrigger && (layerMask & (1 << c.gameObject.layer)) != 0 && !c.Holds(origin)))
            {
                if (Enter(c, origin, d, out float distance) && distance <= nearest)
                {
                    nearest = distance;
                    found = true;
                    hitInfo = new RaycastHit { distance = distance, point = origin + d * distance, collider = c };
                }
            }
            return found;
        }

        /// <summary>Where the ray enters the collider's box, by the slabs of its three axes.</summary>
        static bool Enter(Collider c, Vector3 origin, Vector3 d, out float distance)
        {
            float near = 0f, far = float.MaxValue;
            float[] o = { origin.x, origin.y, origin.z }, dir = { d.x, d.y, d.z }, min = { c.Min.x, c.Min.y, c.Min.z }, max = { c.Max.x, c.Max.y, c.Max.z };
            for (int i = 0; i < 3; i++)
            {
                if (MathF.Abs(dir[i]) < 1e-8f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) { distance = 0; return false; }
                    continue;
                }
                float t1 = (min[i] - o[i]) / dir[i], t2 = (max[i] - o[i]) / dir[i];
                near = MathF.Max(near, MathF.Min(t1, t2));
                far = MathF.Min(far, MathF.Max(t1, t2));
            }
            distance = near;
            return near <= far;
        }
    }
}
