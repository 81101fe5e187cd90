// Stand-in for Unity's 2D physics queries and colliders (the engine is not available here): only the members the game calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        internal virtual Vector2 shapeSize => Vector2.zero;

        // Axis-aligned box around the transform's position, rotation ignored.
        public Bounds bounds => new Bounds(transform.position, Scaled(shapeSize));

        // A size in the transform's scale.
        internal Vector3 Scaled(Vector2 size)
        {
            Vector3 s = transform.LossyScale;
            return new Vector3(size.x * Math.Abs(s.x), size.y * Math.Abs(s.y), 0f);
        }

        public Vector2 ClosestPoint(Vector2 position) => bounds.ClosestPoint(position);

        // The boxes the queries test: the collider's own, or a tilemap collider's cells.
        internal virtual IEnumerable<Bounds> shapes => new[] { bounds };

        // Those of them that may meet the area of a query (a tilemap collider looks only at the cells under it).
        internal virtual IEnumerable<Bounds> ShapesNear(Bounds area) => shapes;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        internal override Vector2 shapeSize => size;
    }

    public class PolygonCollider2D : Collider2D { }

    public struct RaycastHit2D
    {
        internal Collider2D collider;

        public float distance { get; internal set; }
        public Vector2 point { get; internal set; }
        public Transform transform => collider is null ? null : collider.transform;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        // The live colliders on the mask's layers, in the order of their objects and of the components on each.
        static IEnumerable<Collider2D> Colliders(int layerMask) =>
            EngineHost.colliders.Where(c => ((1 << c.gameObject.layer) & layerMask) != 0)
                .OrderBy(c => c.gameObject.order).ThenBy(c => c.gameObject.components.IndexOf(c)).ToList();

        // Edges are inclusive: touching counts as overlapping, as Unity counts contact.
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
        {
            var box = new Bounds(point, new Vector3(Math.Abs(size.x), Math.Abs(size.y), 0f));
            return Colliders(layerMask).Where(c => c.ShapesNear(box).Any(b => b.Intersects(box))).ToArray();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) =>
            Colliders(layerMask).Where(c => c.ShapesNear(new Bounds(point, new Vector3(2 * radius, 2 * radius, 0f)))
                .Any(b => ((Vector2)b.ClosestPoint(point) - point).magnitude <= radius)).ToArray();

        public static Collider2D[] OverlapPointAll(Vector2 point) =>
            Colliders(DefaultRaycastLayers).Where(c => c.ShapesNear(new Bounds(point, Vector3.zero)).Any(b => b.Contains(point))).ToArray();

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D[] hits = RaycastAll(origin, direction, distance, layerMask);
            return hits.Length > 0 ? hits[0] : default;
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            Vector2 end = origin + dir * (float.IsInfinity(distance) ? 0f : distance);
            var along = new Bounds((origin + end) * 0.5f, new Vector3(Math.Abs(end.x - origin.x), Math.Abs(end.y - origin.y), 0f));
            foreach (Collider2D c in Colliders(layerMask))
            {
                float t = float.PositiveInfinity;
                foreach (Bounds shape in float.IsInfinity(distance) ? c.shapes : c.ShapesNear(along))
                    if (Cast(shape, origin, dir, out float enter)) t = Math.Min(t, enter);
                if (t <= distance)
                    hits.Add(new RaycastHit2D { collider = c, distance = t, point = origin + dir * t });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        // Slab test of a ray against a 2D box; a box holding the origin is hit at 0 (queriesStartInColliders).
        static bool Cast(Bounds b, Vector2 o, Vector2 d, out float enter)
        {
            Vector3 lo = b.min, hi = b.max;
            float tMin = 0f, tMax = float.PositiveInfinity;
            enter = 0f;
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y;
                float la = axis == 0 ? lo.x : lo.y, ha = axis == 0 ? hi.x : hi.y;
                if (da == 0f)
                {
                    if (oa < la || oa > ha) return false;
                    continue;
                }
                float t1 = (la - oa) / da, t2 = (ha - oa) / da;
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
                if (tMin > tMax) return false;
            }
            enter = tMin;
            return true;
        }
    }
}
