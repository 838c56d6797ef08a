// Stand-in for the Unity engine's physics: no contact resolution; rays against collider boxes and spheres, rigidbodies integrate their velocities.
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
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override bool Hit(Ray ray, out float distance, out Vector3 normal) => Box(ray, center, size, out distance, out normal);
    }

    // The mesh of a placeholder is a unit box, so a MeshCollider is the box of its transform's scale.
    public class MeshCollider : Collider { }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override bool Hit(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0;
            normal = default;
            Vector3 s = transform.lossyScale;
            Vector3 c = transform.TransformPoint(center);
            float r = radius * Mathf.Max(Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)), Mathf.Abs(s.z));
            Vector3 oc = ray.origin - c;
            if (oc.sqrMagnitude <= r * r) return false;
            float b = Vector3.Dot(oc, ray.direction), disc = b * b - (oc.sqrMagnitude - r * r);
            if (disc < 0 || -b - Mathf.Sqrt(disc) < 0) return false;
            distance = -b - Mathf.Sqrt(disc);
            normal = (ray.GetPoint(distance) - c).normalized;
            return true;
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

    // Never raised: the stand-in resolves no contacts.
    public class Collision
    {
        public Collider collider { get; internal set; }
        public Vector3 impulse { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        public ContactPoint GetContact(int index) => default;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static bool autoSimulation { get; set; } = true;

        public static void Simulate(float step)
        {
            foreach (Rigidbody rb in Player.Live<Rigidbody>()) rb.Step(step);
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
