// Stand-in for the Unity engine: Physics2D (settings, layer collision, ray and overlap queries) and the structs it hands out.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity's RaycastHit2D also has rigidbody and transform properties, and this stub has neither.
    /// </summary>
    public struct RaycastHit2D
    {
        internal Collider2D m_Collider;

        public Collider2D collider { get { return m_Collider; } }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public Vector2 centroid { get; set; }
        public float distance { get; set; }
        /// <summary>Where along the cast the hit lies, 0..1 of the cast distance.</summary>
        public float fraction { get; set; }

        public static implicit operator bool(RaycastHit2D hit) { return hit.m_Collider != null; }
    }

    /// <summary>
    /// Unity's ContactPoint2D also carries otherCollider, rigidbody, normalImpulse and
    /// tangentImpulse, which this stub lacks.
    /// </summary>
    public struct ContactPoint2D
    {
        internal Collider2D m_Collider;

        public Vector2 point { get; internal set; }
        /// <summary>Points from the collider toward the receiver of the message.</summary>
        public Vector2 normal { get; internal set; }
        public float separation { get; internal set; }
        public Vector2 relativeVelocity { get; internal set; }
        public Collider2D collider { get { return m_Collider; } }
    }

    /// <summary>What OnCollisionEnter2D/Stay2D/Exit2D receive: collider is the other one.</summary>
    public class Collision2D
    {
        internal Collider2D m_Collider;
        internal Rigidbody2D m_Rigidbody;
        internal ContactPoint2D[] m_Contacts;

        public Collider2D collider { get { return m_Collider; } }
        public GameObject gameObject { get { return m_Rigidbody != null ? m_Rigidbody.gameObject : m_Collider.gameObject; } }
        public Vector2 relativeVelocity { get; internal set; }
        public int GetContacts(ContactPoint2D[] contacts)
        {
            int n = Math.Min(contacts.Length, m_Contacts.Length);
            Array.Copy(m_Contacts, contacts, n);
            return n;
        }
    }

    /// <summary>
    /// Only part of Unity's Physics2D is here: Raycast, RaycastAll, Linecast, IgnoreCollision and
    /// the Overlap queries are absent, leaving RaycastNonAlloc as the one ray query.
    /// </summary>
    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        static readonly int[] s_layerCollisionMasks = new int[32];
        static readonly HashSet<long> s_ignoredPairs = new HashSet<long>();
        static Vector2 s_gravity;

        public static Vector2 gravity { get { return s_gravity; } set { s_gravity = value; } }
        public static bool queriesHitTriggers { get; set; }
        /// <summary>A ray starting inside a collider hits it at distance 0.</summary>
        public static bool queriesStartInColliders { get; set; }
        public static bool callbacksOnDisable { get; set; }
        public static float defaultContactOffset { get; set; }

        static Physics2D() { ResetSettings(); }

        internal static void ResetSettings()
        {
            s_gravity = new Vector2(0f, -9.81f);
            queriesHitTriggers = queriesStartInColliders = callbacksOnDisable = true;
            defaultContactOffset = 0.01f;
            for (int i = 0; i < 32; i++) s_layerCollisionMasks[i] = AllLayers;
            foreach (var pair in LayerMask.s_IgnoredCollisions) IgnoreLayerCollision(LayerMask.NameToLayer(pair[0]), LayerMask.NameToLayer(pair[1]));
            s_ignoredPairs.Clear();
        }

        // ---- collision filtering ----
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { s_layerCollisionMasks[layer1] &= ~(1 << layer2); s_layerCollisionMasks[layer2] &= ~(1 << layer1); }
            else { s_layerCollisionMasks[layer1] |= 1 << layer2; s_layerCollisionMasks[layer2] |= 1 << layer1; }
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return (s_layerCollisionMasks[layer1] >> layer2 & 1) == 0; }
        /// <summary>
        /// With no IgnoreCollision method here, nothing adds to s_ignoredPairs, so this gives false
        /// for every pair. In Unity, a pair passed to Physics2D.IgnoreCollision reports true.
        /// </summary>
        public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2) { return s_ignoredPairs.Contains(PhysicsWorld.Key(collider1, collider2)); }

        // ---- rays ----
        /// <summary>Fills results with the hits sorted by distance and returns how many were written.</summary>
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, float minDepth = Mathf.NegativeInfinity, float maxDepth = Mathf.Infinity)
        {
            return Fill(Hits(origin, direction, distance, layerMask, minDepth, maxDepth, queriesHitTriggers), results);
        }

        static int Fill<T>(List<T> hits, T[] results)
        {
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        static List<RaycastHit2D> Hits(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth, bool triggers)
        {
            var hits = new List<RaycastHit2D>();
            var d = direction.normalized;
            if (d == Vector2.zero || distance < 0f) return hits;
            foreach (var c in Candidates(layerMask, minDepth, maxDepth, triggers))
            {
                float t; Vector2 n;
                if (!PhysicsWorld.Ray(c, origin, d, distance, out t, out n)) continue;
                var p = origin + d * t;
                hits.Add(new RaycastHit2D { m_Collider = c, point = p, centroid = p, normal = n, distance = t, fraction = float.IsInfinity(distance) || distance == 0f ? 0f : t / distance });
            }
            return hits.OrderBy(h => h.distance).ToList();
        }

        static List<Collider2D> Candidates(int layerMask, float minDepth, float maxDepth, bool triggers)
        {
            var list = new List<Collider2D>();
            foreach (var c in PhysicsWorld.s_colliders)
            {
                if ((layerMask >> c.gameObject.layer & 1) == 0 || !triggers && c.m_IsTrigger || !c.InWorld) continue;
                float z = c.transform.position.z;
                if (z >= minDepth && z <= maxDepth) list.Add(c);
            }
            return list;
        }
    }
}
