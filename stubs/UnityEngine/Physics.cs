// Stand-in for the Unity engine: 2D colliders with point tests, Physics2D.OverlapPoint, Rigidbody2D (no simulation)
using System;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public abstract bool OverlapPoint(Vector2 point);
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        public override bool OverlapPoint(Vector2 point)
        {
            var s = transform.lossyScale;
            return ((Vector2)transform.position - point).magnitude <= radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public override bool OverlapPoint(Vector2 point)
        {
            Vector2 l = transform.InverseTransformPoint(point);
            return Math.Abs(l.x) <= size.x / 2 && Math.Abs(l.y) <= size.y / 2;
        }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };

        public Bounds bounds
        {
            get
            {
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue), max = new Vector3(float.MinValue, float.MinValue);
                foreach (var p in points)
                {
                    Vector3 w = transform.TransformPoint(p);
                    min = new Vector3(Math.Min(min.x, w.x), Math.Min(min.y, w.y), w.z);
                    max = new Vector3(Math.Max(max.x, w.x), Math.Max(max.y, w.y), w.z);
                }
                return new Bounds { min = min, max = max };
            }
        }

        public override bool OverlapPoint(Vector2 point)
        {
            Vector2 p = transform.InverseTransformPoint(point);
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
        public override bool OverlapPoint(Vector2 point) => false;
    }

    public class Collider : Component { }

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

    public enum RigidbodyConstraints2D { FreezeRotation = 4, FreezeAll = 7 }
    public enum RigidbodySleepMode2D { NeverSleep }
    public enum CollisionDetectionMode2D { Continuous = 1 }

    // No simulation: the settings are kept and nothing reads them.
    public sealed class Rigidbody2D : Component
    {
        public bool simulated = true;
        public RigidbodyConstraints2D constraints;
        public RigidbodySleepMode2D sleepMode;
        public CollisionDetectionMode2D collisionDetectionMode;

        // The body and its transform are one: moving one moves the other.
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>
        /// The body moves at once here, unlike Unity, where MovePosition takes effect during the
        /// next physics step.
        /// </summary>
        public void MovePosition(Vector2 p) => position = p;
        public void WakeUp() { }
    }
}
