// Stand-in for the Unity engine's physics: colliders keep their shapes, and Raycast tests a ray against their bounds.
using System;
using System.Linq;

namespace UnityEngine
{
    public struct Ray
    {
        Vector3 directionValue;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; directionValue = direction.normalized; }

        public Vector3 origin { get; set; }
        public Vector3 direction { get => directionValue; set => directionValue = value.normalized; }
        public Vector3 GetPoint(float distance) => origin + directionValue * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public int triangleIndex { get; set; }
        public Transform transform => collider?.transform;
    }

    public struct Plane
    {
        public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }

        public Vector3 normal { get; set; }
        public float distance { get; set; }

        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, normal);
            float from = -Vector3.Dot(ray.origin, normal) - distance;
            if (Mathf.Approximately(along, 0f)) { enter = 0f; return false; }
            enter = from / along;
            return enter > 0f;
        }
    }

    public struct LayerMask
    {
        // The built-in layers, then the user layers the project's tag and layer settings name, from 8 on.
        static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "ProcedureModel", "DragPlane" };

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName) is int i && i >= 0 && layerName != "" ? i : -1;

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) if (NameToLayer(n) is int layer && layer >= 0) mask |= 1 << layer;
            return mask;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>The world-space box around the shape.</summary>
        public Bounds bounds => Renderer.WorldBounds(transform, LocalBounds());

        internal virtual Bounds LocalBounds() => new Bounds();

        /// <summary>Where the ray enters the shape; a box test of the bounds unless the shape says otherwise.</summary>
        internal virtual bool Hit(Ray ray, out RaycastHit hit)
        {
            // A rotated box is tested as its world axis-aligned bounds here, not as the rotated
            // shape Unity tests.
            hit = new RaycastHit { collider = this, triangleIndex = -1 };
            if (!Physics.HitBox(ray, bounds, out float d)) return false;
            hit.distance = d; hit.point = ray.GetPoint(d);
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds() => new Bounds(center, size);
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds LocalBounds() => sharedMesh != null ? sharedMesh.bounds : new Bounds();

        /// <summary>The nearest triangle of the mesh that the ray crosses (Möller–Trumbore, both faces).</summary>
        internal override bool Hit(Ray ray, out RaycastHit hit)
        {
            hit = new RaycastHit { collider = this, distance = float.PositiveInfinity, triangleIndex = -1 };
            if (sharedMesh == null || !base.Hit(ray, out _)) return false;
            Vector3[] v = sharedMesh.vertices;
            int[] tris = sharedMesh.triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = transform.TransformPoint(v[tris[i]]), e1 = transform.TransformPoint(v[tris[i + 1]]) - a, e2 = transform.TransformPoint(v[tris[i + 2]]) - a;
                Vector3 p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Mathf.Approximately(det, 0f)) continue;
                Vector3 s = ray.origin - a, q = Vector3.Cross(s, e1);
                float u = Vector3.Dot(s, p) / det, w = Vector3.Dot(ray.direction, q) / det, d = Vector3.Dot(e2, q) / det;
                // Back faces count here, while Unity's raycasts skip them unless
                // queriesHitBackfaces is on.
                if (u < 0f || w < 0f || u + w > 1f || d < 0f || d >= hit.distance) continue;
                hit.distance = d; hit.point = ray.GetPoint(d); hit.triangleIndex = i / 3;
            }
            return hit.triangleIndex >= 0;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            bool found = false;
            foreach (Collider c in Object.FindAll(typeof(Collider), false).Cast<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (!c.Hit(ray, out RaycastHit hit) || hit.distance > maxDistance || found && hit.distance >= hitInfo.distance) continue;
                hitInfo = hit;
                found = true;
            }
            return found;
        }

        // Slab test: the distance at which the ray enters the box.
        internal static bool HitBox(Ray ray, Bounds box, out float enter)
        {
            // A ray that starts inside the box hits at distance 0 here, while Unity's Raycast does
            // not report a collider that contains the origin.
            enter = 0f;
            float exit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = ray.origin[axis], d = ray.direction[axis], lo = box.min[axis], hi = box.max[axis];
                if (Mathf.Approximately(d, 0f)) { if (o < lo || o > hi) return false; continue; }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                enter = Math.Max(enter, t1);
                exit = Math.Min(exit, t2);
                if (enter > exit) return false;
            }
            return true;
        }
    }
}
