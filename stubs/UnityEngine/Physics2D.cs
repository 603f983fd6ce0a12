// Stand-in for the Unity engine: 2D colliders, Rigidbody2D, Physics2D ray queries and trigger contacts; the 3D collider types.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
    }

    public class BoxCollider : Collider { }

    public enum CollisionDetectionMode2D { Continuous = 1 }

    public class Rigidbody2D : Component
    {
        [SerializeField] bool m_isKinematic;
        [SerializeField] CollisionDetectionMode2D m_mode;
        public bool isKinematic { get => m_isKinematic; set => m_isKinematic = value; }
        public CollisionDetectionMode2D collisionDetectionMode { get => m_mode; set => m_mode = value; }
    }

    public abstract class Collider2D : Behaviour
    {
        [SerializeField] bool m_isTrigger;
        public bool isTrigger { get => m_isTrigger; set => m_isTrigger = value; }

        internal Vector2 Center => transform.position;
        internal Vector2 Scale { get { Vector3 s = transform.lossyScale; return new Vector2(Math.Abs(s.x), Math.Abs(s.y)); } }
        // Axis-aligned bounds (min, max) at the given centre.
        internal abstract void Bounds(Vector2 c, out Vector2 min, out Vector2 max);
        internal abstract bool Contains(Vector2 p);
        // Distance along the ray (dir normalised) to where it enters, or -1.
        internal abstract float Enter(Vector2 o, Vector2 dir);
    }

    public class CircleCollider2D : Collider2D
    {
        [SerializeField] float m_radius = 0.5f;
        public float radius { get => m_radius; set => m_radius = value; }
        internal float WorldRadius { get { Vector2 s = Scale; return m_radius * Math.Max(s.x, s.y); } }
        internal override void Bounds(Vector2 c, out Vector2 min, out Vector2 max)
        { float r = WorldRadius; min = new Vector2(c.x - r, c.y - r); max = new Vector2(c.x + r, c.y + r); }
        internal override bool Contains(Vector2 p) { float r = WorldRadius; Vector2 d = p - Center; return d.x * d.x + d.y * d.y <= r * r; }
        internal override float Enter(Vector2 o, Vector2 dir)
        {
            if (Contains(o)) return 0f;
            Vector2 m = o - Center; float r = WorldRadius;
            float b = m.x * dir.x + m.y * dir.y, c = m.x * m.x + m.y * m.y - r * r, disc = b * b - c;
            if (b > 0 || disc < 0) return -1f;
            return -b - (float)Math.Sqrt(disc);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_size = Vector2.one;
        public Vector2 size { get => m_size; set => m_size = value; }
        internal override void Bounds(Vector2 c, out Vector2 min, out Vector2 max)
        {
            Vector2 s = Scale; float hx = m_size.x * s.x / 2, hy = m_size.y * s.y / 2;
            min = new Vector2(c.x - hx, c.y - hy); max = new Vector2(c.x + hx, c.y + hy);
        }
        internal override bool Contains(Vector2 p) { Bounds(Center, out Vector2 a, out Vector2 b); return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y; }
        internal override float Enter(Vector2 o, Vector2 dir)
        {
            if (Contains(o)) return 0f;
            Bounds(Center, out Vector2 a, out Vector2 b);
            float t0 = 0f, t1 = float.MaxValue;
            if (!Slab(o.x, dir.x, a.x, b.x, ref t0, ref t1) || !Slab(o.y, dir.y, a.y, b.y, ref t0, ref t1)) return -1f;
            return t0;
        }
        static bool Slab(float o, float d, float lo, float hi, ref float t0, ref float t1)
        {
            if (Math.Abs(d) < 1E-09f) return o >= lo && o <= hi;
            float u = (lo - o) / d, v = (hi - o) / d;
            if (u > v) (u, v) = (v, u);
            t0 = Math.Max(t0, u); t1 = Math.Min(t1, v);
            return t0 <= t1;
        }
    }

    public struct RaycastHit2D
    {
        internal Collider2D m_collider;
        public Collider2D collider => m_collider;
        public Transform transform => m_collider != null ? m_collider.transform : null;
    }

    public static class Physics2D
    {
        // All colliders at the origin (zero direction) or along the ray, nearest first.
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) => Cast(origin, direction, float.PositiveInfinity).ToArray();

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            List<RaycastHit2D> hits = Cast(origin, direction, distance);
            return hits.Count > 0 ? hits[0] : default;
        }

        static List<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance)
        {
            var found = new List<(float d, Collider2D c)>();
            float len = direction.magnitude;
            Vector2 dir = len > 0 ? direction * (1f / len) : Vector2.zero;
            foreach (Collider2D c in Engine.LiveColliders())
            {
                float d = len > 0 ? c.Enter(origin, dir) : (c.Contains(origin) ? 0f : -1f);
                if (d >= 0 && d <= distance) found.Add((d, c));
            }
            var hits = new List<RaycastHit2D>();
            foreach (var f in Stable(found)) hits.Add(new RaycastHit2D { m_collider = f.c });
            return hits;
        }
        static IEnumerable<(float d, Collider2D c)> Stable(List<(float d, Collider2D c)> l)
        { var idx = new List<int>(); for (int i = 0; i < l.Count; i++) idx.Add(i); idx.Sort((a, b) => l[a].d != l[b].d ? l[a].d.CompareTo(l[b].d) : a.CompareTo(b)); foreach (int i in idx) yield return l[i]; }

        // Trigger contacts: pairs (trigger with a Rigidbody2D, other collider) that overlap now.
        static readonly HashSet<(Collider2D, Collider2D)> s_contacts = new HashSet<(Collider2D, Collider2D)>();
        static readonly Dictionary<Collider2D, Vector2> s_lastPos = new Dictionary<Collider2D, Vector2>();

        internal static void Reset() { s_contacts.Clear(); s_lastPos.Clear(); }

        internal static void Simulate()
        {
            List<Collider2D> all = Engine.LiveColliders();
            var now = new HashSet<(Collider2D, Collider2D)>();
            var enters = new List<(Collider2D, Collider2D)>();
            var moved = new Dictionary<Collider2D, Vector2>();
            foreach (Collider2D t in all)
            {
                Rigidbody2D rb = Body(t);
                // Here a contact starts only from a trigger that has a Rigidbody2D on itself or on
                // a parent. Unity also reports a trigger without a body when the other collider
                // has one.
                if (!t.isTrigger || rb == null) continue;
                Vector2 cur = t.Center;
                moved[t] = cur;
                // The trigger is tested by its axis-aligned bounds, so a circle trigger acts as a
                // square and rotation is ignored. Unity tests the real shape.
                t.Bounds(cur, out Vector2 a, out Vector2 b);
                // A continuous body sweeps from where it was last frame.
                if (rb.collisionDetectionMode == CollisionDetectionMode2D.Continuous && s_lastPos.TryGetValue(t, out Vector2 prev))
                {
                    t.Bounds(prev, out Vector2 pa, out Vector2 pb);
                    a = new Vector2(Math.Min(a.x, pa.x), Math.Min(a.y, pa.y)); b = new Vector2(Math.Max(b.x, pb.x), Math.Max(b.y, pb.y));
                }
                foreach (Collider2D o in all)
                {
                    if (o == t || Body(o) == rb || !Overlaps(a, b, o)) continue;
                    if (now.Contains((o, t))) continue;
                    now.Add((t, o));
                    if (!s_contacts.Contains((t, o)) && !s_contacts.Contains((o, t))) enters.Add((t, o));
                }
            }
            s_contacts.Clear(); s_contacts.UnionWith(now);
            s_lastPos.Clear(); foreach (var kv in moved) s_lastPos[kv.Key] = kv.Value;
            // Only OnTriggerEnter2D is sent here. Unity also sends OnTriggerStay2D while a pair
            // overlaps and OnTriggerExit2D when the pair separates.
            foreach (var (t, o) in enters)
            {
                if (!t.Alive || !o.Alive) continue;
                Engine.SendMessage(t.gameObject, "OnTriggerEnter2D", o, true);
                Engine.SendMessage(o.gameObject, "OnTriggerEnter2D", t, true);
            }
        }

        static Rigidbody2D Body(Collider2D c)
        {
            for (Transform t = c.transform; t != null; t = t.m_parent) { Rigidbody2D rb = t.gameObject.GetComponent<Rigidbody2D>(); if (rb != null) return rb; }
            return null;
        }

        // Does the box (min a, max b) overlap collider o?
        static bool Overlaps(Vector2 a, Vector2 b, Collider2D o)
        {
            if (o is CircleCollider2D circle)
            {
                Vector2 c = o.Center; float r = circle.WorldRadius;
                float dx = c.x - Mathf.Clamp(c.x, a.x, b.x), dy = c.y - Mathf.Clamp(c.y, a.y, b.y);
                return dx * dx + dy * dy <= r * r;
            }
            o.Bounds(o.Center, out Vector2 oa, out Vector2 ob);
            return a.x <= ob.x && b.x >= oa.x && a.y <= ob.y && b.y >= oa.y;
        }
    }
}
