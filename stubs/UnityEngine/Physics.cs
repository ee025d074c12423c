// Stand-in for UnityEngine.Physics, RaycastHit, QueryTriggerInteraction, Collision and ContactPoint: plain physics.
// Queries test the enabled colliders of active objects; Simulate integrates the rigidbodies, solves the joints,
// pushes overlapping solid bodies apart and sends the collision and trigger messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    public struct RaycastHit
    {
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal float m_Distance;
        internal Collider m_Collider;

        public Vector3 point
        {
            get { return m_Point; }
            set { m_Point = value; }
        }

        public Vector3 normal
        {
            get { return m_Normal; }
            set { m_Normal = value; }
        }

        public float distance
        {
            get { return m_Distance; }
            set { m_Distance = value; }
        }

        public Collider collider
        {
            get { return m_Collider; }
        }

        public Rigidbody rigidbody
        {
            get { return m_Collider != null ? m_Collider.attachedRigidbody : null; }
        }

        public Transform transform
        {
            get
            {
                Rigidbody rb = rigidbody;
                if (rb != null)
                {
                    return rb.transform;
                }
                return m_Collider != null ? m_Collider.transform : null;
            }
        }
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point;
        internal Vector3 m_Normal;

        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
    }

    public class Collision
    {
        internal Collider m_Collider;
        internal Vector3 m_RelativeVelocity;
        internal ContactPoint[] m_Contacts;

        public Collider collider { get { return m_Collider; } }
        public Rigidbody rigidbody { get { return m_Collider.attachedRigidbody; } }
        public GameObject gameObject { get { return m_Collider.gameObject; } }
        public Transform transform { get { return m_Collider.transform; } }
        public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }
        public ContactPoint[] contacts { get { return m_Contacts; } }
    }

    public static class Physics
    {
        private const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;
        internal const float sleepThreshold = 0.005f;

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        private static readonly HashSet<(Collider, Collider)> _ignoredPairs = new HashSet<(Collider, Collider)>(PairComparer.Instance);
        private static Dictionary<(Collider, Collider), bool> _touching = new Dictionary<(Collider, Collider), bool>(PairComparer.Instance);

        private sealed class PairComparer : IEqualityComparer<(Collider, Collider)>
        {
            internal static readonly PairComparer Instance = new PairComparer();

            public bool Equals((Collider, Collider) a, (Collider, Collider) b)
            {
                return ReferenceEquals(a.Item1, b.Item1) && ReferenceEquals(a.Item2, b.Item2);
            }

            public int GetHashCode((Collider, Collider) p)
            {
                return HashCode.Combine(System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.Item1), System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.Item2));
            }
        }

        private static (Collider, Collider) Key(Collider a, Collider b)
        {
            return a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ReferenceEquals(collider1, null) || ReferenceEquals(collider2, null))
            {
                return;
            }
            if (ignore)
            {
                _ignoredPairs.Add(Key(collider1, collider2));
            }
            else
            {
                _ignoredPairs.Remove(Key(collider1, collider2));
            }
        }

        // Queries

        private static bool Accept(Collider c, int layerMask, QueryTriggerInteraction q)
        {
            if (c.destroyed || c.go == null || (layerMask & (1 << c.go.layer)) == 0 || !c.Active)
            {
                return false;
            }
            if (c.isTrigger)
            {
                return q != QueryTriggerInteraction.Ignore;
            }
            return true;
        }

        private static List<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            List<Collider> list = new List<Collider>();
            foreach (Collider c in Collider.Registry)
            {
                if (Accept(c, layerMask, q))
                {
                    list.Add(c);
                }
            }
            return list;
        }

        private static bool RayHitsBounds(Bounds b, Vector3 o, Vector3 d, float maxDistance, float inflate)
        {
            b.extents += Vector3.one * inflate;
            Vector3 lo = b.min;
            Vector3 hi = b.max;
            float tmin = 0f;
            float tmax = maxDistance;
            for (int i = 0; i < 3; i++)
            {
                if (MathF.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i];
                float t2 = (hi[i] - o[i]) / d[i];
                tmin = MathF.Max(tmin, MathF.Min(t1, t2));
                tmax = MathF.Min(tmax, MathF.Max(t1, t2));
                if (tmin > tmax)
                {
                    return false;
                }
            }
            return true;
        }

        // Casts a sphere of the given radius (0 for a ray); starting overlaps give distance 0 when includeOverlaps.
        private static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q, bool includeOverlaps)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 d = direction.normalized;
            if (d.sqrMagnitude == 0f || maxDistance < 0f)
            {
                return hits;
            }
            float reach = float.IsInfinity(maxDistance) ? 1e6f : maxDistance;
            foreach (Collider c in Candidates(layerMask, q))
            {
                if (!RayHitsBounds(c.WorldBounds(), origin, d, reach, radius))
                {
                    continue;
                }
                if (radius > 0f && (c.Closest(origin) - origin).sqrMagnitude <= radius * radius)
                {
                    if (includeOverlaps)
                    {
                        hits.Add(new RaycastHit { m_Collider = c, m_Distance = 0f, m_Normal = -d, m_Point = Vector3.zero });
                    }
                    continue;
                }
                if (c.RayShape(origin, d, radius, out float t, out Vector3 n) && t <= reach)
                {
                    hits.Add(new RaycastHit { m_Collider = c, m_Distance = t, m_Normal = n, m_Point = origin + d * t - n * radius });
                }
            }
            return hits;
        }

        private static bool Closest(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            if (hits.Count == 0)
            {
                return false;
            }
            hitInfo = hits[0];
            foreach (RaycastHit h in hits)
            {
                if (h.m_Distance < hitInfo.m_Distance)
                {
                    hitInfo = h;
                }
            }
            return true;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Closest(Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(origin, direction, out RaycastHit hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out RaycastHit hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction, false).ToArray();
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Closest(Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, true);
            int n = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, n);
            return n;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<Collider> result = new List<Collider>();
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                if ((c.Closest(position) - position).sqrMagnitude <= radius * radius)
                {
                    result.Add(c);
                }
            }
            return result.ToArray();
        }

        // Simulation

        private struct Entry
        {
            internal Collider collider;
            internal Rigidbody body;
            internal Bounds bounds;
        }

        private struct Touch
        {
            internal Entry a;
            internal Entry b;
            internal bool trigger;
            internal Vector3 normal;
            internal Vector3 point;
            internal float depth;
            internal Vector3 relativeVelocity;
        }

        // A fresh start: no bodies, colliders, joints, ignored or touching pairs are left from before, gravity as set up.
        internal static void Reset()
        {
            Collider.Registry.Clear();
            Rigidbody.Registry.Clear();
            Joint.Registry.Clear();
            _ignoredPairs.Clear();
            _touching.Clear();
            gravity = new Vector3(0f, -9.81f, 0f);
        }

        internal static void Simulate(float dt)
        {
            if (dt <= 0f)
            {
                return;
            }
            Collider.Registry.RemoveWhere(c => c.destroyed);
            Rigidbody.Registry.RemoveWhere(b => b.destroyed);
            Joint.Registry.RemoveWhere(j => j.destroyed);
            _ignoredPairs.RemoveWhere(p => p.Item1.destroyed || p.Item2.destroyed);
            List<Rigidbody> bodies = new List<Rigidbody>();
            foreach (Rigidbody b in Rigidbody.Registry)
            {
                if (b.go != null && b.go.activeInHierarchy)
                {
                    bodies.Add(b);
                }
            }
            foreach (Rigidbody b in bodies)
            {
                b.Integrate(dt);
            }
            SolveJoints(dt);
            foreach (Rigidbody b in bodies)
            {
                b.Move(dt);
            }
            Contacts();
            foreach (Rigidbody b in bodies)
            {
                if (b)
                {
                    b.CheckSleep();
                }
            }
        }

        private static void SolveJoints(float dt)
        {
            Joint[] joints = new Joint[Joint.Registry.Count];
            Joint.Registry.CopyTo(joints);
            foreach (Joint j in joints)
            {
                if (!j || !j.gameObject.activeInHierarchy || (!ReferenceEquals(j.connectedBody, null) && !j.connectedBody))
                {
                    continue;
                }
                Rigidbody own = j.GetComponent<Rigidbody>();
                if (own == null)
                {
                    continue;
                }
                float force = j.Solve(own, dt);
                if (force > j.breakForce)
                {
                    Joint.Registry.Remove(j);
                    j.gameObject.SendMessage("OnJointBreak", force, SendMessageOptions.DontRequireReceiver);
                    Object.Destroy(j);
                }
            }
        }

        private static bool JoinedWithoutCollision(Rigidbody a, Rigidbody b)
        {
            foreach (Joint j in Joint.Registry)
            {
                if (!j.enableCollision && j)
                {
                    Rigidbody own = j.GetComponent<Rigidbody>();
                    if ((ReferenceEquals(own, a) && ReferenceEquals(j.connectedBody, b)) || (ReferenceEquals(own, b) && ReferenceEquals(j.connectedBody, a)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private static void Contacts()
        {
            List<Entry> entries = new List<Entry>();
            foreach (Collider c in Collider.Registry)
            {
                if (c.Active)
                {
                    Rigidbody rb = c.attachedRigidbody;
                    if (rb == null || rb.detectCollisions)
                    {
                        entries.Add(new Entry { collider = c, body = rb, bounds = c.WorldBounds() });
                    }
                }
            }
            entries.Sort((x, y) => x.bounds.min.x.CompareTo(y.bounds.min.x));
            List<Touch> touches = new List<Touch>();
            Dictionary<(Collider, Collider), bool> now = new Dictionary<(Collider, Collider), bool>(PairComparer.Instance);
            for (int i = 0; i < entries.Count; i++)
            {
                Entry a = entries[i];
                float maxX = a.bounds.max.x + ContactOffset;
                for (int k = i + 1; k < entries.Count && entries[k].bounds.min.x <= maxX; k++)
                {
                    Entry b = entries[k];
                    if (!Pairable(a, b, out bool trigger))
                    {
                        continue;
                    }
                    Bounds grown = a.bounds;
                    grown.extents += Vector3.one * ContactOffset;
                    if (!grown.Intersects(b.bounds) || !Test(a.collider, b.collider, out Vector3 n, out float depth, out Vector3 point) || depth < -ContactOffset)
                    {
                        continue;
                    }
                    Touch t = new Touch { a = a, b = b, trigger = trigger, normal = n, point = point, depth = depth };
                    if (!trigger)
                    {
                        Resolve(ref t);
                    }
                    touches.Add(t);
                    now[Key(a.collider, b.collider)] = trigger;
                }
            }
            Dictionary<(Collider, Collider), bool> before = _touching;
            _touching = now;
            foreach (Touch t in touches)
            {
                bool wasTrigger;
                bool stay = before.TryGetValue(Key(t.a.collider, t.b.collider), out wasTrigger) && wasTrigger == t.trigger;
                if (t.trigger)
                {
                    SendTrigger(t.a.collider, t.b.collider, stay ? "OnTriggerStay" : "OnTriggerEnter");
                }
                else
                {
                    SendCollision(t, stay ? "OnCollisionStay" : "OnCollisionEnter");
                }
            }
            foreach (KeyValuePair<(Collider, Collider), bool> old in before)
            {
                Collider a = old.Key.Item1;
                Collider b = old.Key.Item2;
                if (now.ContainsKey(old.Key) || !a.Active || !b.Active)
                {
                    continue;
                }
                if (old.Value)
                {
                    SendTrigger(a, b, "OnTriggerExit");
                }
                else
                {
                    Rigidbody ra = a.attachedRigidbody;
                    Rigidbody rb = b.attachedRigidbody;
                    Touch t = new Touch { a = new Entry { collider = a, body = ra }, b = new Entry { collider = b, body = rb } };
                    t.relativeVelocity = (ra != null ? ra.Velocity : Vector3.zero) - (rb != null ? rb.Velocity : Vector3.zero);
                    SendCollision(t, "OnCollisionExit");
                }
            }
        }

        private const float ContactOffset = 0.01f;

        private static bool Pairable(Entry a, Entry b, out bool trigger)
        {
            trigger = a.collider.isTrigger || b.collider.isTrigger;
            if ((a.body == null && b.body == null) || (a.body != null && ReferenceEquals(a.body, b.body)))
            {
                return false;
            }
            if (_ignoredPairs.Contains(Key(a.collider, b.collider)))
            {
                return false;
            }
            if (trigger)
            {
                return true;
            }
            bool dynamicA = a.body != null && !a.body.isKinematic;
            bool dynamicB = b.body != null && !b.body.isKinematic;
            return (dynamicA || dynamicB) && !JoinedWithoutCollision(a.body, b.body);
        }

        private static void Resolve(ref Touch t)
        {
            Rigidbody ra = t.a.body;
            Rigidbody rb = t.b.body;
            Vector3 va = ra != null ? ra.Velocity : Vector3.zero;
            Vector3 vb = rb != null ? rb.Velocity : Vector3.zero;
            t.relativeVelocity = va - vb;
            bool awakeA = ra != null && !ra.isKinematic && !ra.sleeping;
            bool awakeB = rb != null && !rb.isKinematic && !rb.sleeping;
            float wa = ra != null && (awakeA || awakeB) ? ra.InverseMass : 0f;
            float wb = rb != null && (awakeA || awakeB) ? rb.InverseMass : 0f;
            if (wa + wb <= 0f)
            {
                return;
            }
            if (wa > 0f && ra.sleeping)
            {
                ra.WakeUp();
            }
            if (wb > 0f && rb.sleeping)
            {
                rb.WakeUp();
            }
            if (t.depth > 0f)
            {
                float share = t.depth / (wa + wb);
                if (wa > 0f)
                {
                    ra.transform.position += t.normal * (share * wa);
                }
                if (wb > 0f)
                {
                    rb.transform.position -= t.normal * (share * wb);
                }
            }
            float vn = Vector3.Dot(va - vb, t.normal);
            if (vn < 0f)
            {
                float j = -vn / (wa + wb);
                if (wa > 0f)
                {
                    ra.Velocity = va + t.normal * (j * wa);
                }
                if (wb > 0f)
                {
                    rb.Velocity = vb - t.normal * (j * wb);
                }
            }
        }

        private static void Deliver(Collider c, string message, object arg)
        {
            c.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            Rigidbody rb = c.attachedRigidbody;
            if (rb != null && !ReferenceEquals(rb.gameObject, c.gameObject))
            {
                rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            }
        }

        private static void SendTrigger(Collider a, Collider b, string message)
        {
            if (a.Active && b.Active)
            {
                Deliver(a, message, b);
            }
            if (a.Active && b.Active)
            {
                Deliver(b, message, a);
            }
        }

        private static void SendCollision(Touch t, string message)
        {
            Collider a = t.a.collider;
            Collider b = t.b.collider;
            ContactPoint[] forA = t.normal == Vector3.zero && t.point == Vector3.zero ? new ContactPoint[0] : new[] { new ContactPoint { m_Point = t.point, m_Normal = t.normal } };
            ContactPoint[] forB = forA.Length == 0 ? forA : new[] { new ContactPoint { m_Point = t.point, m_Normal = -t.normal } };
            if (a.Active && b.Active)
            {
                Deliver(a, message, new Collision { m_Collider = b, m_RelativeVelocity = t.relativeVelocity, m_Contacts = forA });
            }
            if (a.Active && b.Active)
            {
                Deliver(b, message, new Collision { m_Collider = a, m_RelativeVelocity = t.relativeVelocity, m_Contacts = forB });
            }
        }

        // Shape tests: normal points from b towards a; depth > 0 when overlapping.

        private static bool Round(Collider c, out Vector3 a, out Vector3 b, out float r)
        {
            SphereCollider s = c as SphereCollider;
            if (s != null)
            {
                a = b = s.WorldCenter;
                r = s.WorldRadius;
                return true;
            }
            CapsuleCollider cap = c as CapsuleCollider;
            if (cap != null)
            {
                cap.Segment(out a, out b, out r);
                return true;
            }
            a = b = Vector3.zero;
            r = 0f;
            return false;
        }

        private static bool Test(Collider ca, Collider cb, out Vector3 n, out float depth, out Vector3 point)
        {
            bool roundA = Round(ca, out Vector3 a0, out Vector3 a1, out float ra);
            bool roundB = Round(cb, out Vector3 b0, out Vector3 b1, out float rb);
            BoxCollider boxA = ca as BoxCollider;
            BoxCollider boxB = cb as BoxCollider;
            if (roundA && roundB)
            {
                SegmentSegment(a0, a1, b0, b1, out Vector3 pa, out Vector3 pb);
                Vector3 d = pa - pb;
                float dist = d.magnitude;
                n = dist > 1e-6f ? d / dist : Vector3.up;
                depth = ra + rb - dist;
                point = pb + n * rb;
                return true;
            }
            if (roundA && boxB != null)
            {
                return RoundBox(a0, a1, ra, boxB, out n, out depth, out point);
            }
            if (boxA != null && roundB)
            {
                bool hit = RoundBox(b0, b1, rb, boxA, out n, out depth, out point);
                n = -n;
                return hit;
            }
            Bounds A = ca.WorldBounds();
            Bounds B = cb.WorldBounds();
            Vector3 lo = Vector3.Max(A.min, B.min);
            Vector3 hi = Vector3.Min(A.max, B.max);
            Vector3 overlap = hi - lo;
            int axis = overlap.x < overlap.y ? (overlap.x < overlap.z ? 0 : 2) : (overlap.y < overlap.z ? 1 : 2);
            n = Vector3.zero;
            n[axis] = A.center[axis] >= B.center[axis] ? 1f : -1f;
            depth = overlap[axis];
            point = (lo + hi) * 0.5f;
            return true;
        }

        private static bool RoundBox(Vector3 a, Vector3 b, float r, BoxCollider box, out Vector3 n, out float depth, out Vector3 point)
        {
            Vector3 p = Collider.ClosestOnSegment(a, b, box.WorldCenter);
            Vector3 q = box.Closest(p);
            for (int k = 0; k < 3; k++)
            {
                p = Collider.ClosestOnSegment(a, b, q);
                q = box.Closest(p);
            }
            Vector3 d = p - q;
            float dist = d.magnitude;
            if (dist > 1e-5f)
            {
                n = d / dist;
                depth = r - dist;
                point = q;
                return true;
            }
            Vector3 l = box.ToLocal(p);
            Vector3 h = box.HalfExtents;
            int axis = 0;
            for (int i = 1; i < 3; i++)
            {
                if (h[i] - MathF.Abs(l[i]) < h[axis] - MathF.Abs(l[axis]))
                {
                    axis = i;
                }
            }
            Vector3 ln = Vector3.zero;
            ln[axis] = l[axis] >= 0f ? 1f : -1f;
            n = box.transform.rotation * ln;
            float inside = h[axis] - MathF.Abs(l[axis]);
            depth = inside + r;
            point = p + n * inside;
            return true;
        }

        private static void SegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1;
            Vector3 d2 = q2 - p2;
            Vector3 r = p1 - p2;
            float a = Vector3.Dot(d1, d1);
            float e = Vector3.Dot(d2, d2);
            float f = Vector3.Dot(d2, r);
            float s;
            float t;
            if (a <= 1e-12f && e <= 1e-12f)
            {
                c1 = p1;
                c2 = p2;
                return;
            }
            if (a <= 1e-12f)
            {
                s = 0f;
                t = Mathf.Clamp01(f / e);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= 1e-12f)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-c / a);
                }
                else
                {
                    float b = Vector3.Dot(d1, d2);
                    float denom = a * e - b * b;
                    s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Mathf.Clamp01(-c / a);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Mathf.Clamp01((b - c) / a);
                    }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }
    }
}
