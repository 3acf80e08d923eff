// Stand-in for the Unity engine: 2D colliders with point tests, Physics2D.OverlapPoint, Rigidbody2D (no simulation)
using System;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public abstract Bounds bounds { get; }
        public abstract bool OverlapPoint(Vector2 point);

        // Local point of the collider's shape (offset removed) for a world point.
        internal Vector2 Local(Vector2 world) => (Vector2)transform.InverseTransformPoint(world) - offset;

        internal Bounds BoundsOf(Vector2[] pts)
        {
            if (pts == null || pts.Length == 0) return new Bounds(transform.TransformPoint(offset), Vector3.zero);
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue), max = new Vector3(float.MinValue, float.MinValue);
            foreach (var p in pts)
            {
                Vector3 w = transform.TransformPoint(p + offset);
                min = new Vector3(Math.Min(min.x, w.x), Math.Min(min.y, w.y), w.z);
                max = new Vector3(Math.Max(max.x, w.x), Math.Max(max.y, w.y), w.z);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        float WorldRadius { get { var s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
        public override Bounds bounds => new Bounds(transform.TransformPoint(offset), new Vector3(2 * WorldRadius, 2 * WorldRadius, 0));
        public override bool OverlapPoint(Vector2 point)
            => ((Vector2)transform.TransformPoint(offset) - point).magnitude <= WorldRadius;
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public override Bounds bounds
            => BoundsOf(new[] { new Vector2(-size.x, -size.y) * 0.5f, new Vector2(size.x, size.y) * 0.5f, new Vector2(-size.x, size.y) * 0.5f, new Vector2(size.x, -size.y) * 0.5f });
        public override bool OverlapPoint(Vector2 point)
        {
            Vector2 l = Local(point);
            return Math.Abs(l.x) <= size.x / 2 && Math.Abs(l.y) <= size.y / 2;
        }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
        public override Bounds bounds => BoundsOf(points);
        public override bool OverlapPoint(Vector2 point)
        {
            Vector2 p = Local(point);
            bool inside = false;
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
            {
                Vector2 a = points[i], b = points[j];
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
            }
            return inside;
        }
    }

    public sealed class EdgeCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, 0), new Vector2(0.5f, 0) };
        public override Bounds bounds => BoundsOf(points);
        public override bool OverlapPoint(Vector2 point) => false;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public static class Physics2D
    {
        public static Collider2D OverlapPoint(Vector2 point, int layerMask = -1)
        {
            foreach (var go in StandIn.Engine.AllObjects())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (var c in go.components)
                    if (c is Collider2D col && col.enabled && col.OverlapPoint(point)) return col;
            }
            return null;
        }
    }

    [Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }
    public enum RigidbodySleepMode2D { NeverSleep, StartAwake, StartAsleep }
    public enum CollisionDetectionMode2D { Discrete, Continuous }

    public sealed class Rigidbody2D : Component
    {
        bool awake = true;
        public bool simulated = true;
        public RigidbodyConstraints2D constraints;
        public RigidbodySleepMode2D sleepMode = RigidbodySleepMode2D.StartAwake;
        public CollisionDetectionMode2D collisionDetectionMode;

        // The body and its transform are one: moving one moves the other.
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public void MovePosition(Vector2 p) { position = p; awake = true; }
        public void WakeUp() => awake = true;
        public bool IsAwake() => awake;
    }
}
