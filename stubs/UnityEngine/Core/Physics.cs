// Stand-in for the Unity engine's physics: rays against collider boxes and spheres; rigidbodies integrate their velocities and
// touch other colliders' boxes (no joints, friction or continuous collision).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Ray
    {
        Vector3 dir;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
        public Vector3 origin { get; set; }
        public Vector3 direction { get => dir; set => dir = value.normalized; }
        public Vector3 GetPoint(float distance) => origin + dir * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            if (!enabled || !gameObject.activeInHierarchy || !Hit(ray, out float d, out Vector3 n) || d > maxDistance) return false;
            hit = new RaycastHit { point = ray.GetPoint(d), normal = n, distance = d, collider = this };
            return true;
        }

        // Ray against the box (center, size) in this collider's local space; a ray starting inside hits nothing.
        internal virtual bool Hit(Ray ray, out float distance, out Vector3 normal) => Box(ray, Vector3.zero, Vector3.one, out distance, out normal);

        protected bool Box(Ray ray, Vector3 center, Vector3 size, out float distance, out Vector3 normal)
        {
            distance = 0;
            normal = default;
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - center - o;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float h = size[i] * 0.5f;
                if (Mathf.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < -h || o[i] > h) return false;
                    continue;
                }
                float t1 = (-h - o[i]) / d[i], t2 = (h - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tMin) { tMin = t1; axis = i; }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            if (axis < 0 || tMin < 0) return false;
            Vector3 local = Vector3.zero;
            local[axis] = d[axis] > 0 ? -1 : 1;
            Vector3 s = transform.lossyScale;
            normal = (transform.rotation * new Vector3(local.x / s.x, local.y / s.y, local.z / s.z)).normalized;
            distance = (transform.TransformPoint(center + o + d * tMin) - ray.origin).magnitude;
            return true;
        }

        // This collider's box in world space (centre, unit axes, half sizes); a sphere has none.
        internal virtual bool WorldBox(out Vector3 c, out Vector3[] axes, out Vector3 half) => WorldBox(Vector3.zero, Vector3.one, out c, out axes, out half);

        protected bool WorldBox(Vector3 center, Vector3 size, out Vector3 c, out Vector3[] axes, out Vector3 half)
        {
            Quaternion r = transform.rotation;
            Vector3 s = transform.lossyScale;
            c = transform.TransformPoint(center);
            axes = new[] { r * Vector3.right, r * Vector3.up, r * Vector3.forward };
            half = new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)) * 0.5f;
            return true;
        }

        // How deep this collider reaches into the box (c, axes, half), negative when apart, along the normal that
        // points out of the box, and the deepest point of this collider (boxes by separating axes).
        internal virtual float Depth(Vector3 c, Vector3[] axes, Vector3 half, out Vector3 normal, out Vector3 point)
        {
            WorldBox(out Vector3 myC, out Vector3[] my, out Vector3 myHalf);
            float depth = float.PositiveInfinity;
            normal = Vector3.up;
            var candidates = new List<Vector3>(my.Concat(axes));
            foreach (Vector3 a in my)
                foreach (Vector3 b in axes)
                    candidates.Add(Vector3.Cross(a, b));
            foreach (Vector3 axis in candidates)
            {
                if (axis.sqrMagnitude < 1e-8f) continue;
                Vector3 n = axis.normalized;
                float dist = Vector3.Dot(myC - c, n);
                float overlap = Extent(my, myHalf, n) + Extent(axes, half, n) - Mathf.Abs(dist);
                if (overlap < depth) { depth = overlap; normal = dist < 0 ? -n : n; }
            }
            point = myC;
            for (int i = 0; i < 3; i++) point -= my[i] * (Vector3.Dot(my[i], normal) > 0 ? myHalf[i] : -myHalf[i]);
            return depth;
        }

        static float Extent(Vector3[] axes, Vector3 half, Vector3 n) =>
            Mathf.Abs(Vector3.Dot(axes[0], n)) * half.x + Mathf.Abs(Vector3.Dot(axes[1], n)) * half.y + Mathf.Abs(Vector3.Dot(axes[2], n)) * half.z;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override bool Hit(Ray ray, out float distance, out Vector3 normal) => Box(ray, center, size, out distance, out normal);
        internal override bool WorldBox(out Vector3 c, out Vector3[] axes, out Vector3 half) => WorldBox(center, size, out c, out axes, out half);
    }

    // The mesh of a placeholder is a unit box, so a MeshCollider is the box of its transform's scale.
    public class MeshCollider : Collider { }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        // The centre in world space and the radius scaled by the largest axis of the scale.
        float WorldSphere(out Vector3 c)
        {
            Vector3 s = transform.lossyScale;
            c = transform.TransformPoint(center);
            return radius * Mathf.Max(Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)), Mathf.Abs(s.z));
        }

        internal override bool Hit(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0;
            normal = default;
            float r = WorldSphere(out Vector3 c);
            Vector3 oc = ray.origin - c;
            if (oc.sqrMagnitude <= r * r) return false;
            float b = Vector3.Dot(oc, ray.direction), disc = b * b - (oc.sqrMagnitude - r * r);
            if (disc < 0 || -b - Mathf.Sqrt(disc) < 0) return false;
            distance = -b - Mathf.Sqrt(disc);
            normal = (ray.GetPoint(distance) - c).normalized;
            return true;
        }

        internal override bool WorldBox(out Vector3 c, out Vector3[] axes, out Vector3 half)
        {
            (c, axes, half) = (default, null, default);
            return false;
        }

        // Against the box's closest point to the centre; a centre inside the box leaves by the nearest face.
        internal override float Depth(Vector3 c, Vector3[] axes, Vector3 half, out Vector3 normal, out Vector3 point)
        {
            float r = WorldSphere(out Vector3 p);
            Vector3 closest = c;
            float inside = float.PositiveInfinity;
            normal = Vector3.up;
            for (int i = 0; i < 3; i++)
            {
                float d = Vector3.Dot(p - c, axes[i]);
                closest += axes[i] * Mathf.Clamp(d, -half[i], half[i]);
                if (half[i] - Mathf.Abs(d) < inside) { inside = half[i] - Mathf.Abs(d); normal = d < 0 ? -axes[i] : axes[i]; }
            }
            float gap = (p - closest).magnitude;
            if (gap > 1e-6f) normal = (p - closest) / gap;
            else gap = -inside;
            point = p - normal * r;
            return r - gap;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public float mass { get; set; } = 1;
        public Vector3 inertiaTensor { get; set; } = Vector3.one;
        public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>
        /// Only velocity and angular velocity move the body in this stub: no gravity, drag or
        /// forces act on it, unlike Unity, where a body with useGravity (on by default) also falls.
        /// </summary>
        internal void Step(float dt)
        {
            if (isKinematic) return;
            transform.position += velocity * dt;
            float w = angularVelocity.magnitude;
            if (w > 0) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
        }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider thisCollider { get; internal set; }
    }

    public class Collision
    {
        internal ContactPoint contact;
        public Collider collider { get; internal set; }
        public Vector3 impulse { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        /// <summary>
        /// The index is ignored in this stub and every index gives the one stored contact, while
        /// Unity keeps a separate contact for each touching point.
        /// </summary>
        public ContactPoint GetContact(int index) => contact;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static bool autoSimulation { get; set; } = true;

        // Unity's default contact offset: colliders this close touch.
        const float ContactOffset = 0.01f;
        // The pairs (the body's collider, the other) that touched in the last step.
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        // Moves the bodies; a non-kinematic body's colliders that touch another solid box raise OnCollisionEnter on the body's
        // scripts when the touch begins and OnCollisionExit when it ends, and are put back on its surface, without the
        // velocity into it.
        public static void Simulate(float step)
        {
            // This stub raises only OnCollisionEnter and OnCollisionExit: no OnCollisionStay is
            // sent while a touch lasts, and triggers raise no OnTrigger messages, unlike Unity,
            // which sends both.
            List<Collider> solids = null;
            var now = new HashSet<(Collider, Collider)>();
            var events = new List<(Rigidbody, string, Collision)>();
            foreach (Rigidbody rb in Player.Live<Rigidbody>())
            {
                rb.Step(step);
                // The solid colliders are gathered only in a step that has a body to touch them.
                if (!rb.isKinematic) Touch(rb, solids ??= Player.Live<Collider>().Where(c => c.enabled && !c.isTrigger).ToList(), now, events);
            }
            foreach (var (mine, other) in touching)
                if (!now.Contains((mine, other)) && mine && mine.GetComponentInParent<Rigidbody>() is Rigidbody body)
                    events.Add((body, "OnCollisionExit", new Collision { collider = other, contact = new ContactPoint { thisCollider = mine } }));
            touching = now;
            // Messages go only to scripts on the moving body's own GameObject in this stub, while
            // Unity also sends the collision to the other collider's object.
            foreach (var (rb, message, collision) in events)
                foreach (MonoBehaviour mb in rb.GetComponents<MonoBehaviour>())
                    if (!mb.destroyed) mb.Message(message, collision);
        }

        static void Touch(Rigidbody rb, List<Collider> solids, HashSet<(Collider, Collider)> now, List<(Rigidbody, string, Collision)> events)
        {
            Collider[] own = rb.GetComponentsInChildren<Collider>();
            List<Collider> others = solids.Except(own).ToList();
            var contacts = new List<(Collider mine, Collider other)>();
            foreach (Collider mine in own.Where(c => c.enabled && !c.isTrigger))
                foreach (Collider other in others)
                {
                    if (!other.WorldBox(out Vector3 c, out Vector3[] axes, out Vector3 half)) continue;
                    if (mine.Depth(c, axes, half, out Vector3 normal, out Vector3 point) < -ContactOffset) continue;
                    contacts.Add((mine, other));
                    now.Add((mine, other));
                    if (touching.Contains((mine, other))) continue;
                    float into = Mathf.Min(0, Vector3.Dot(rb.velocity, normal));
                    events.Add((rb, "OnCollisionEnter", new Collision
                    {
                        collider = other,
                        relativeVelocity = rb.velocity,
                        impulse = normal * -into * rb.mass,
                        contact = new ContactPoint { point = point, normal = normal, thisCollider = mine },
                    }));
                }
            foreach (var (mine, other) in contacts)
            {
                other.WorldBox(out Vector3 c, out Vector3[] axes, out Vector3 half);
                float depth = mine.Depth(c, axes, half, out Vector3 normal, out _);
                if (depth <= 0) continue;
                rb.position += normal * depth;
                rb.velocity -= normal * Mathf.Min(0, Vector3.Dot(rb.velocity, normal));
            }
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            hit = default;
            RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, layerMask);
            if (hits.Length == 0) return false;
            hit = hits.OrderBy(h => h.distance).First();
            return true;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            var ray = new Ray(origin, direction);
            var list = new List<RaycastHit>();
            foreach (Collider c in Player.Live<Collider>())
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(ray, out RaycastHit h, maxDistance)) list.Add(h);
            return list.ToArray();
        }
    }
}
