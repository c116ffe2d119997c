// Stand-in for the Unity engine: Collider2D and its shapes (box, circle, polygon, edge), and PlatformEffector2D.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Collider2D also offers members such as sharedMaterial, density, OverlapPoint,
    /// IsTouching and Raycast, and this stub has none of them.
    /// </summary>
    public class Collider2D : Behaviour
    {
        [SerializeField] internal bool m_IsTrigger, m_UsedByEffector;
        [SerializeField] internal Vector2 m_Offset;

        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public bool usedByEffector { get { return m_UsedByEffector; } set { m_UsedByEffector = value; } }
        public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }
        /// <summary>The Rigidbody2D on this GameObject or the nearest parent.</summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.m_parent)
                {
                    var rb = t.m_gameObject.GetComponent<Rigidbody2D>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }
        /// <summary>World AABB; empty while the collider is disabled or inactive, as in Unity.</summary>
        public Bounds bounds { get { return m_aliveState && m_Enabled ? ShapeBounds() : new Bounds(); } }

        internal override void EngineAliveChanged(bool alive)
        {
            PhysicsWorld.Register(PhysicsWorld.s_colliders, this, alive);
            if (!alive) PhysicsWorld.Gone(this);
        }

        /// <summary>Takes part in the physics world: alive, enabled, and not on a body with simulated off.</summary>
        internal bool InWorld
        {
            get
            {
                if (!m_aliveState || !m_Enabled || m_destroyed) return false;
                var rb = attachedRigidbody;
                return rb == null || rb.m_Simulated;
            }
        }

        internal Vector2 World(Vector2 local) { return transform.TransformPoint(local + m_Offset); }
        internal float MaxScale { get { var s = transform.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); } }
        /// <summary>
        /// Box and circle colliders are handled through their world AABB here: Parts gives its four
        /// corners, and a box's ContainsPoint tests it. So a rotated box, or a circle, acts as an
        /// axis-aligned box in overlap tests, unlike Unity, which keeps the real oriented box and
        /// circle.
        /// </summary>
        internal virtual Bounds ShapeBounds() { return new Bounds(transform.position, Vector3.zero); }
        /// <summary>World point lists of a polygon (closed) or edge chain (open); null for shapes handled by their bounds.</summary>
        internal virtual List<Vector2[]> Paths() { return null; }
        internal virtual bool ClosedPaths { get { return true; } }
        internal virtual bool ContainsPoint(Vector2 p)
        {
            var b = ShapeBounds();
            return p.x > b.min.x + PhysicsWorld.k_Eps && p.x < b.max.x - PhysicsWorld.k_Eps && p.y > b.min.y + PhysicsWorld.k_Eps && p.y < b.max.y - PhysicsWorld.k_Eps;
        }
        /// <summary>Convex pieces for overlap tests: the corners of the bounds, each polygon path, or each edge segment.</summary>
        internal List<Vector2[]> Parts()
        {
            var paths = Paths();
            if (paths == null)
            {
                var b = ShapeBounds();
                return new List<Vector2[]> { new Vector2[] { b.min, new Vector2(b.max.x, b.min.y), b.max, new Vector2(b.min.x, b.max.y) } };
            }
            if (ClosedPaths) return paths;
            var parts = new List<Vector2[]>();
            foreach (var p in paths)
                for (int i = 0; i + 1 < p.Length; i++) parts.Add(new[] { p[i], p[i + 1] });
            return parts;
        }
        internal Bounds BoundsOf(IEnumerable<Vector2> points, float expand)
        {
            Vector2 min = Vector2.positiveInfinity, max = Vector2.negativeInfinity;
            foreach (var p in points) { min = Vector2.Min(min, p); max = Vector2.Max(max, p); }
            if (min.x > max.x) min = max = transform.position;
            var b = new Bounds();
            b.SetMinMax(new Vector3(min.x - expand, min.y - expand, transform.position.z), new Vector3(max.x + expand, max.y + expand, transform.position.z));
            return b;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        [SerializeField] internal Vector2 m_Size = Vector2.one;

        public Vector2 size { get { return m_Size; } set { m_Size = value; } }

        internal override Bounds ShapeBounds()
        {
            var h = m_Size * 0.5f;
            return BoundsOf(new[] { World(-h), World(h), World(new Vector2(-h.x, h.y)), World(new Vector2(h.x, -h.y)) }, 0f);
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        [SerializeField] internal float m_Radius = 0.5f;

        public float radius { get { return m_Radius; } set { m_Radius = Mathf.Max(value, 0f); } }

        internal Vector2 WorldCenter { get { return World(Vector2.zero); } }
        internal float WorldRadius { get { return m_Radius * MaxScale; } }
        internal override Bounds ShapeBounds()
        {
            var c = WorldCenter;
            return new Bounds(new Vector3(c.x, c.y, transform.position.z), new Vector3(WorldRadius * 2f, WorldRadius * 2f, 0f));
        }
        internal override bool ContainsPoint(Vector2 p) { return (p - WorldCenter).magnitude < WorldRadius - PhysicsWorld.k_Eps; }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        [SerializeField] internal Vector2[][] m_Paths = { new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) } };

        public Vector2[] points { get { return m_Paths.Length > 0 ? GetPath(0) : new Vector2[0]; } set { SetPath(0, value); } }
        public int pathCount
        {
            get { return m_Paths.Length; }
            set
            {
                int old = m_Paths.Length;
                Array.Resize(ref m_Paths, Math.Max(value, 0));
                for (int i = old; i < m_Paths.Length; i++) m_Paths[i] = new Vector2[0];
            }
        }
        public Vector2[] GetPath(int index) { return (Vector2[])m_Paths[index].Clone(); }
        public void SetPath(int index, Vector2[] points)
        {
            if (index >= m_Paths.Length) pathCount = index + 1;
            m_Paths[index] = (Vector2[])points.Clone();
        }

        internal override List<Vector2[]> Paths() { return m_Paths.Where(p => p.Length > 0).Select(p => p.Select(World).ToArray()).ToList(); }
        internal override Bounds ShapeBounds() { return BoundsOf(Paths().SelectMany(p => p), 0f); }
        internal override bool ContainsPoint(Vector2 p)
        {
            bool inside = false;
            foreach (var path in Paths())
            {
                if (PhysicsWorld.DistanceToPath(p, path, true) <= PhysicsWorld.k_Eps) return false;
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                    if ((path[i].y > p.y) != (path[j].y > p.y) && p.x < (path[j].x - path[i].x) * (p.y - path[i].y) / (path[j].y - path[i].y) + path[i].x)
                        inside = !inside;
            }
            return inside;
        }
    }

    public sealed class EdgeCollider2D : Collider2D
    {
        [SerializeField] internal Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        public Vector2[] points { get { return (Vector2[])m_Points.Clone(); } set { m_Points = (Vector2[])value.Clone(); } }

        internal override List<Vector2[]> Paths() { return new List<Vector2[]> { m_Points.Select(World).ToArray() }; }
        internal override bool ClosedPaths { get { return false; } }
        internal override Bounds ShapeBounds() { return BoundsOf(Paths()[0], 0f); }
        internal override bool ContainsPoint(Vector2 p) { return false; }
    }

    public class Effector2D : Behaviour
    {
        /// <summary>
        /// Unity's Effector2D exposes useColliderMask as a public property; here it is only this
        /// internal field.
        /// </summary>
        [SerializeField] internal bool m_UseColliderMask = true;
        [SerializeField] internal int m_ColliderMask = -1;

        /// <summary>Layers the effector acts on; when useColliderMask is on, it replaces the layer collision matrix for its colliders.</summary>
        public int colliderMask { get { return m_ColliderMask; } set { m_ColliderMask = value; } }
    }

    /// <summary>One-way platform: a collider with usedByEffector only blocks bodies coming down onto it from above.</summary>
    public sealed class PlatformEffector2D : Effector2D
    {
        /// <summary>
        /// Unity's PlatformEffector2D also has surfaceArc, rotationalOffset, sideArc and side
        /// friction and bounce settings. None exist here, so the one-way side is fixed as the top.
        /// </summary>
        [SerializeField] internal bool m_UseOneWay = true;

        public bool useOneWay { get { return m_UseOneWay; } set { m_UseOneWay = value; } }
    }
}
