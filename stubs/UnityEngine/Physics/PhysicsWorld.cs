// Stand-in for the Unity engine: the 2D physics step (moving bodies, stopping them at colliders, contact messages) and its geometry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// One step per frame: bodies move, dynamic ones are pushed out of the colliders they overlap, then the touching pairs
    /// get their Enter/Stay/Exit messages. A body is tested as the AABB of each of its colliders; the polygon and edge
    /// colliders it meets keep their real segments, so slopes give real normals.
    /// </summary>
    internal static class PhysicsWorld
    {
        internal const float k_Eps = 1e-5f;
        /// <summary>Gap left between a resolved body and what stopped it, as Box2D's skin does.</summary>
        const float k_Skin = 0.001f;
        /// <summary>How deep a body may be inside a one-way platform and still land on it.</summary>
        const float k_OneWaySlack = 0.05f;
        /// <summary>Friction of the default material where a body rests on a floor (not against walls or ceilings).</summary>
        const float k_Friction = 0.4f;

        internal static readonly List<Collider2D> s_colliders = new List<Collider2D>();
        internal static readonly List<Rigidbody2D> s_bodies = new List<Rigidbody2D>();
        static Dictionary<long, Pair> s_pairs = new Dictionary<long, Pair>();

        sealed class Shape
        {
            public Collider2D c;
            public Rigidbody2D rb;
            public Vector2 min, max;
            public List<Vector2[]> parts;
            public bool boxy;
        }

        sealed class Pair
        {
            public Collider2D a, b;
            public Rigidbody2D bodyA, bodyB;
            public bool trigger;
            /// <summary>Contacts as seen by a: normals point from b toward a.</summary>
            public ContactPoint2D[] contacts;
        }

#pragma warning disable CA2255 // the stand-in installs its physics step when the assembly loads
        [ModuleInitializer]
        internal static void Install()
        {
            EngineHost.s_physicsStep = Step;
            EngineHost.s_onReset += () => { s_colliders.Clear(); s_bodies.Clear(); s_pairs.Clear(); Physics2D.ResetSettings(); };
        }
#pragma warning restore CA2255

        internal static void Register<T>(List<T> list, T item, bool alive) where T : class
        {
            int i = list.FindIndex(x => ReferenceEquals(x, item));
            if (alive && i < 0) list.Add(item);
            else if (!alive && i >= 0) list.RemoveAt(i);
        }

        internal static long Key(Collider2D a, Collider2D b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (long)x << 32 | (uint)y : (long)y << 32 | (uint)x;
        }

        static bool Dynamic(Rigidbody2D rb) { return rb != null && rb.m_BodyType == RigidbodyType2D.Dynamic; }
        static bool Moving(Rigidbody2D rb) { return rb != null && rb.m_BodyType != RigidbodyType2D.Static; }

        // ---- step ----

        static void Step()
        {
            float dt = Time.deltaTime;
            var bodies = s_bodies.ToArray();
            foreach (var rb in bodies) if (rb.m_Simulated && !rb.m_destroyed) rb.Integrate(dt);
            var world = new List<Shape>();
            foreach (var c in s_colliders)
            {
                if (!c.InWorld) continue;
                var b = c.ShapeBounds();
                world.Add(new Shape { c = c, rb = c.attachedRigidbody, min = b.min, max = b.max, parts = c.Parts(), boxy = c.Paths() == null });
            }
            for (int pass = 0; pass < 2; pass++) Resolve(world, bodies);
            UpdateContacts(world);
        }

        /// <summary>Pushes dynamic bodies out of the non-trigger colliders they overlap, on the axis of least penetration.</summary>
        static void Resolve(List<Shape> world, Rigidbody2D[] bodies)
        {
            foreach (var s in world)
            {
                var rb = s.rb;
                if (s.c.m_IsTrigger || !Dynamic(rb)) continue;
                foreach (var o in world)
                {
                    if (o.c.m_IsTrigger || ReferenceEquals(o.rb, rb) || !AabbOverlap(s, o, 0f) || !Allowed(s.c, o.c)) continue;
                    if (Dynamic(o.rb) && Array.IndexOf(bodies, o.rb) < Array.IndexOf(bodies, rb)) continue;
                    foreach (var part in o.parts)
                    {
                        Vector2 n; float depth;
                        if (!Sat(s.min, s.max, part, 0f, out n, out depth) || depth <= 0f) continue;
                        // Floors and ceilings push straight up or down, so bodies stand on slopes instead of sliding.
                        if (Mathf.Abs(n.y) >= 0.7f) { depth /= Mathf.Abs(n.y); n = new Vector2(0f, Mathf.Sign(n.y)); }
                        if (OneWay(o.c) && !(n.y > 0f && rb.m_velocity.y <= 0f && depth <= -rb.m_stepMove.y + k_OneWaySlack)) continue;
                        Push(s, o, n, depth + k_Skin, world);
                    }
                }
            }
        }

        static void Push(Shape s, Shape o, Vector2 n, float depth, List<Shape> world)
        {
            Rigidbody2D a = s.rb, b = Dynamic(o.rb) ? o.rb : null;
            float wa = InvMass(a, n), wb = b != null ? InvMass(b, n) : 0f;
            if (wa + wb <= 0f) return;
            Move(a, n * (depth * wa / (wa + wb)), world);
            if (b != null) Move(b, -n * (depth * wb / (wa + wb)), world);
            var vb = Moving(o.rb) ? o.rb.m_velocity : Vector2.zero;
            float vn = Vector2.Dot(a.m_velocity - vb, n);
            if (vn >= 0f) return;
            float j = -vn / (wa + wb);
            a.m_velocity += n * (j * wa);
            if (b != null) b.m_velocity -= n * (j * wb);
            // Friction, where a body rests on the other's top: the sliding is stopped by at most k_Friction times the push that stopped the approach.
            if (n.y < 0.7f && (b == null || n.y > -0.7f)) return;
            // A circle free to turn (a disc: r^2 / inertia = 2 / mass) is set rolling by it instead, and then rolls on.
            var circle = s.c as CircleCollider2D;
            float r = circle != null && !a.freezeRotation ? circle.WorldRadius : 0f;
            var t = Vector2.Perpendicular(n);
            float vt = Vector2.Dot(a.m_velocity - vb, t) - a.m_angularVelocity * Mathf.Deg2Rad * r;
            float jt = Mathf.Clamp(-vt / (wa * (r > 0f ? 3f : 1f) + wb), -k_Friction * j, k_Friction * j);
            a.m_velocity += t * (jt * wa);
            if (r > 0f) a.m_angularVelocity -= 2f * jt * wa / r * Mathf.Rad2Deg;
            if (b != null) b.m_velocity -= t * (jt * wb);
        }

        static float InvMass(Rigidbody2D rb, Vector2 n)
        {
            var f = rb.m_Constraints;
            if (n.x != 0f && (f & RigidbodyConstraints2D.FreezePositionX) != 0 || n.y != 0f && (f & RigidbodyConstraints2D.FreezePositionY) != 0) return 0f;
            return 1f / rb.m_Mass;
        }

        static void Move(Rigidbody2D rb, Vector2 d, List<Shape> world)
        {
            rb.transform.position += (Vector3)d;
            foreach (var s in world)
            {
                if (!ReferenceEquals(s.rb, rb)) continue;
                s.min += d; s.max += d;
                foreach (var part in s.parts) for (int i = 0; i < part.Length; i++) part[i] += d;
            }
        }

        // ---- contacts and messages ----

        static void UpdateContacts(List<Shape> world)
        {
            var current = new Dictionary<long, Pair>();
            for (int i = 0; i < world.Count; i++)
            {
                for (int j = i + 1; j < world.Count; j++)
                {
                    Shape s = world[i], o = world[j];
                    if (s.rb != null && ReferenceEquals(s.rb, o.rb)) continue;
                    bool trigger = s.c.m_IsTrigger || o.c.m_IsTrigger;
                    if (trigger ? !Moving(s.rb) && !Moving(o.rb) : !Dynamic(s.rb) && !Dynamic(o.rb)) continue;
                    // Shapes touch within the contact offset, triggers too (as a body resting on a floor touches it).
                    if (!AabbOverlap(s, o, Physics2D.defaultContactOffset) || !Allowed(s.c, o.c)) continue;
                    var contacts = Touch(s, o, Physics2D.defaultContactOffset);
                    if (contacts == null) continue;
                    if (!trigger && (OneWay(o.c) && !(contacts[0].normal.y > 0f && -contacts[0].separation <= k_OneWaySlack)
                        || OneWay(s.c) && !(contacts[0].normal.y < 0f && -contacts[0].separation <= k_OneWaySlack))) continue;
                    current[Key(s.c, o.c)] = new Pair { a = s.c, b = o.c, bodyA = s.rb, bodyB = o.rb, trigger = trigger, contacts = contacts };
                }
            }
            var before = s_pairs;
            s_pairs = current;
            foreach (var kv in before)
            {
                Pair now;
                if (!current.TryGetValue(kv.Key, out now) || now.trigger != kv.Value.trigger) Send(kv.Value, "Exit");
            }
            foreach (var kv in current.ToList())
            {
                Pair old;
                if (s_pairs.ContainsKey(kv.Key)) Send(kv.Value, before.TryGetValue(kv.Key, out old) && old.trigger == kv.Value.trigger ? "Stay" : "Enter");
            }
        }

        /// <summary>A collider stopped being alive (deactivated or destroyed): its pairs end now, with Exit messages.</summary>
        internal static void Gone(Collider2D c)
        {
            foreach (var kv in s_pairs.Where(kv => ReferenceEquals(kv.Value.a, c) || ReferenceEquals(kv.Value.b, c)).ToList())
            {
                s_pairs.Remove(kv.Key);
                if (Physics2D.callbacksOnDisable) Send(kv.Value, "Exit");
            }
        }

        static void Send(Pair p, string phase)
        {
            string message = "On" + (p.trigger ? "Trigger" : "Collision") + phase + "2D";
            bool exit = phase == "Exit";
            SendTo(p.a, p.bodyA, p.b, p.bodyB, message, p, exit, 1f);
            SendTo(p.b, p.bodyB, p.a, p.bodyA, message, p, exit, -1f);
        }

        /// <summary>Unity sends to the collider's GameObject and to its rigidbody's GameObject.</summary>
        static void SendTo(Collider2D self, Rigidbody2D selfBody, Collider2D other, Rigidbody2D otherBody, string message, Pair p, bool exit, float sign)
        {
            object arg = other;
            if (!p.trigger)
            {
                var rel = (otherBody != null ? otherBody.m_velocity : Vector2.zero) - (selfBody != null ? selfBody.m_velocity : Vector2.zero);
                var contacts = new ContactPoint2D[exit ? 0 : p.contacts.Length];
                for (int i = 0; i < contacts.Length; i++)
                {
                    var c = p.contacts[i];
                    contacts[i] = new ContactPoint2D { m_Collider = other, point = c.point, normal = c.normal * sign, separation = c.separation, relativeVelocity = rel };
                }
                arg = new Collision2D { m_Collider = other, m_Rigidbody = otherBody, m_Contacts = contacts, relativeVelocity = rel };
            }
            var go = self.m_gameObject;
            EngineHost.SendToScripts(go, message, arg);
            if (!ReferenceEquals(selfBody, null) && selfBody.m_gameObject != go) EngineHost.SendToScripts(selfBody.m_gameObject, message, arg);
        }

        /// <summary>Contacts of s with o (normals toward s), using the AABB of one side against the real shape of the other.</summary>
        static ContactPoint2D[] Touch(Shape s, Shape o, float tol)
        {
            bool flip = !s.boxy && o.boxy;
            Shape a = flip ? o : s, b = flip ? s : o;
            var list = new List<ContactPoint2D>();
            foreach (var part in b.parts)
            {
                Vector2 n; float depth;
                if (!Sat(a.min, a.max, part, tol, out n, out depth)) continue;
                list.Add(new ContactPoint2D { m_Collider = o.c, point = ContactPoint(a.min, a.max, n, depth, part), normal = flip ? -n : n, separation = -depth });
            }
            return list.Count > 0 ? list.ToArray() : null;
        }

        static bool AabbOverlap(Shape s, Shape o, float tol)
        {
            return s.min.x <= o.max.x + tol && o.min.x <= s.max.x + tol && s.min.y <= o.max.y + tol && o.min.y <= s.max.y + tol;
        }

        /// <summary>Whether two colliders may touch: IgnoreCollision, then an effector's collider mask or else the layer matrix.</summary>
        static bool Allowed(Collider2D a, Collider2D b)
        {
            if (Physics2D.GetIgnoreCollision(a, b)) return false;
            Effector2D ea = MaskingEffector(a), eb = MaskingEffector(b);
            if (ea == null && eb == null) return !Physics2D.GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer);
            return (ea == null || (ea.m_ColliderMask >> b.gameObject.layer & 1) != 0) && (eb == null || (eb.m_ColliderMask >> a.gameObject.layer & 1) != 0);
        }

        static Effector2D Effector(Collider2D c)
        {
            if (!c.m_UsedByEffector) return null;
            var e = c.gameObject.GetComponent<Effector2D>();
            return e != null && e.m_Enabled && e.m_aliveState ? e : null;
        }
        static Effector2D MaskingEffector(Collider2D c) { var e = Effector(c); return e != null && e.m_UseColliderMask ? e : null; }
        static bool OneWay(Collider2D c) { var e = Effector(c) as PlatformEffector2D; return e != null && e.m_UseOneWay; }

        // ---- geometry ----

        /// <summary>
        /// Separating-axis test of an AABB against a convex point set (a segment when it has two points). On overlap
        /// (within tol) gives the least push that takes the box out: normal points from the points toward the box.
        /// </summary>
        internal static bool Sat(Vector2 min, Vector2 max, Vector2[] pts, float tol, out Vector2 normal, out float depth)
        {
            normal = Vector2.zero;
            depth = float.PositiveInfinity;
            Vector2 c = (min + max) * 0.5f, h = (max - min) * 0.5f;
            int count = pts.Length, edges = count < 2 ? 0 : count == 2 ? 1 : count;
            for (int i = -2; i < edges; i++)
            {
                var ax = i == -2 ? Vector2.right : i == -1 ? Vector2.up : Vector2.Perpendicular(pts[(i + 1) % count] - pts[i]);
                if (ax.sqrMagnitude < 1e-12f) continue;
                ax = ax.normalized;
                float bc = Vector2.Dot(c, ax), br = Mathf.Abs(ax.x) * h.x + Mathf.Abs(ax.y) * h.y, pmin = float.PositiveInfinity, pmax = float.NegativeInfinity;
                foreach (var p in pts) { float d = Vector2.Dot(p, ax); pmin = Mathf.Min(pmin, d); pmax = Mathf.Max(pmax, d); }
                float up = pmax - (bc - br), down = bc + br - pmin;
                if (up < -tol || down < -tol) return false;
                if (up < depth) { depth = up; normal = ax; }
                if (down < depth) { depth = down; normal = -ax; }
            }
            return true;
        }

        /// <summary>The deepest point of the box toward the other shape, moved back along the normal and kept in the overlap.</summary>
        static Vector2 ContactPoint(Vector2 min, Vector2 max, Vector2 n, float depth, Vector2[] part)
        {
            Vector2 pmin = Vector2.positiveInfinity, pmax = Vector2.negativeInfinity;
            foreach (var p in part) { pmin = Vector2.Min(pmin, p); pmax = Vector2.Max(pmax, p); }
            Vector2 lo = Vector2.Max(min, pmin), hi = Vector2.Min(max, pmax), c = (min + max) * 0.5f, h = (max - min) * 0.5f;
            var r = new Vector2(c.x - Mathf.Sign(n.x) * h.x, c.y - Mathf.Sign(n.y) * h.y) + n * depth;
            r.x = Mathf.Abs(n.x) < 1e-4f ? (lo.x + hi.x) * 0.5f : Mathf.Clamp(r.x, Mathf.Min(lo.x, hi.x), Mathf.Max(lo.x, hi.x));
            r.y = Mathf.Abs(n.y) < 1e-4f ? (lo.y + hi.y) * 0.5f : Mathf.Clamp(r.y, Mathf.Min(lo.y, hi.y), Mathf.Max(lo.y, hi.y));
            return r;
        }

        /// <summary>A ray (d normalized) against a collider: slab test for boxes, the circle, or the polygon/edge segments.</summary>
        internal static bool Ray(Collider2D c, Vector2 o, Vector2 d, float maxDistance, out float t, out Vector2 normal)
        {
            var b = c.ShapeBounds();
            if (!RayBox(o, d, b.min, b.max, out t, out normal) || t > maxDistance) return false;
            if (c.ContainsPoint(o)) { t = 0f; normal = -d; return Physics2D.queriesStartInColliders; }
            var circle = c as CircleCollider2D;
            if (circle != null)
            {
                Vector2 m = o - circle.WorldCenter;
                float r = circle.WorldRadius, bq = Vector2.Dot(m, d), disc = bq * bq - (m.sqrMagnitude - r * r);
                if (disc < 0f) return false;
                t = -bq - Mathf.Sqrt(disc);
                if (t < -k_Eps) return false;
                t = Mathf.Max(t, 0f);
                normal = (m + d * t).normalized;
                return t <= maxDistance;
            }
            var paths = c.Paths();
            if (paths == null) return true;
            bool hit = false;
            t = float.PositiveInfinity;
            foreach (var path in paths)
            {
                int segments = c.ClosedPaths && path.Length > 2 ? path.Length : path.Length - 1;
                for (int i = 0; i < segments; i++)
                {
                    Vector2 a = path[i], e = path[(i + 1) % path.Length] - a;
                    float den = Cross(d, e);
                    if (Mathf.Abs(den) < 1e-9f) continue;
                    float ts = Cross(a - o, e) / den, s = Cross(a - o, d) / den;
                    if (ts < 0f || ts > maxDistance || ts >= t || s < -k_Eps || s > 1f + k_Eps) continue;
                    t = ts;
                    normal = Vector2.Perpendicular(e).normalized;
                    if (Vector2.Dot(normal, d) > 0f) normal = -normal;
                    hit = true;
                }
            }
            return hit;
        }

        static float Cross(Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }

        /// <summary>Slab test; a ray running along a face does not hit it. t is clamped to 0 when the ray starts inside.</summary>
        static bool RayBox(Vector2 o, Vector2 d, Vector2 min, Vector2 max, out float t, out Vector2 normal)
        {
            float tmin = 0f, tmax = float.PositiveInfinity;
            normal = -d;
            for (int i = 0; i < 2; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    bool thin = max[i] - min[i] <= 2f * k_Eps;
                    if (thin ? o[i] < min[i] - k_Eps || o[i] > max[i] + k_Eps : o[i] <= min[i] + k_Eps || o[i] >= max[i] - k_Eps) { t = 0f; return false; }
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) { var x = t1; t1 = t2; t2 = x; }
                if (t1 > tmin) { tmin = t1; normal = i == 0 ? new Vector2(-Mathf.Sign(d.x), 0f) : new Vector2(0f, -Mathf.Sign(d.y)); }
                tmax = Mathf.Min(tmax, t2);
            }
            t = tmin;
            return tmin <= tmax;
        }

        internal static float DistanceToPath(Vector2 p, Vector2[] path, bool closed)
        {
            float best = float.PositiveInfinity;
            int segments = closed && path.Length > 2 ? path.Length : path.Length - 1;
            if (path.Length == 1) return (p - path[0]).magnitude;
            for (int i = 0; i < segments; i++)
            {
                Vector2 a = path[i], e = path[(i + 1) % path.Length] - a;
                float s = e.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, e) / e.sqrMagnitude) : 0f;
                best = Mathf.Min(best, (p - (a + e * s)).magnitude);
            }
            return best;
        }
    }
}
