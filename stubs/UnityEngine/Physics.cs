// Stand-in for the Unity engine's physics and scene parts (Collider, BoxCollider, Renderer,
// Rigidbody, Animator, Camera, RectTransform, Physics, Ray, RaycastHit): rays are tested against
// the axis-aligned bounds of enabled colliders on active scene objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public abstract Bounds bounds { get; }
    }

    /// <summary>World bounds are the box moved by the transform's position; rotation is ignored.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds { get { return new Bounds(transform.position + center, size); } }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Bounds localBounds { get; set; }
        public Bounds bounds { get { return new Bounds(transform.position + localBounds.center, localBounds.size); } }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
    }

    public class Animator : Behaviour { }

    public class RectTransform : Component { }

    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera in the scene.</summary>
        public static Camera main { get { return FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.enabled); } }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get; internal set; }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static void SyncTransforms() { }

        /// <summary>Every hit along the ray, in no set order. A collider the ray starts inside is not hit.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                if (!c.enabled || (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)) continue;
                if (!Intersect(c.bounds, ray, out float d, out Vector3 normal) || d > maxDistance) continue;
                hits.Add(new RaycastHit { point = ray.origin + ray.direction * d, normal = normal, distance = d, collider = c, rigidbody = c.GetComponentInParent<Rigidbody>() });
            }
            return hits.ToArray();
        }

        /// <summary>The nearest hit.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            RaycastHit[] all = RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = all.OrderBy(h => h.distance).FirstOrDefault();
            return all.Length > 0;
        }

        /// <summary>The slab test: the distance to where the ray enters the box, and the face it enters.</summary>
        private static bool Intersect(Bounds b, Ray ray, out float distance, out Vector3 normal)
        {
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            normal = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = ray.origin[axis], d = ray.direction[axis], lo = b.min[axis], hi = b.max[axis];
                if (Math.Abs(d) < 1e-7f)
                {
                    if (o < lo || o > hi) { distance = 0f; return false; }
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (Math.Min(t1, t2) > enter)
                {
                    enter = Math.Min(t1, t2);
                    normal = Vector3.zero;
                    normal[axis] = d > 0f ? -1f : 1f;
                }
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            distance = enter;
            return enter >= 0f && enter <= exit;
        }
    }
}
