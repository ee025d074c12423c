// Stand-in for UnityEngine.Collider, SphereCollider, CapsuleCollider, BoxCollider and PhysicMaterial: collision shapes
// in world space (sphere, capsule, oriented box) that the plain physics in Physics.cs tests rays, spheres and each other against.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class PhysicMaterial : Object
    {
        public PhysicMaterial()
        {
        }
    }

    public class Collider : Component
    {
        internal static readonly HashSet<Collider> Registry = new HashSet<Collider>(ReferenceEqualityComparer.Instance);

        public bool enabled = true;
        public bool isTrigger;
        public PhysicMaterial sharedMaterial;

        public Collider()
        {
            Registry.Add(this);
        }

        internal override void Refresh()
        {
            Registry.Add(this);
        }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.GetComponent<Rigidbody>();
                    if (rb != null)
                    {
                        return rb;
                    }
                }
                return null;
            }
        }

        public Bounds bounds
        {
            get { return WorldBounds(); }
        }

        internal bool Active
        {
            get { return this && go != null && enabled && go.activeInHierarchy; }
        }

        internal static float MaxAbs(Vector3 v)
        {
            return MathF.Max(MathF.Abs(v.x), MathF.Max(MathF.Abs(v.y), MathF.Abs(v.z)));
        }

        internal virtual Bounds WorldBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }

        internal virtual Vector3 Closest(Vector3 p)
        {
            return transform.position;
        }

        internal virtual bool RayShape(Vector3 o, Vector3 d, float inflate, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            return false;
        }

        internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t, out Vector3 normal)
        {
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d);
            float cc = Vector3.Dot(m, m) - r * r;
            t = 0f;
            normal = Vector3.zero;
            if (cc <= 0f)
            {
                return false;
            }
            float disc = b * b - cc;
            if (b > 0f || disc < 0f)
            {
                return false;
            }
            t = -b - MathF.Sqrt(disc);
            normal = (o + d * t - c) / r;
            return true;
        }

        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len = ab.sqrMagnitude;
            if (len < 1e-12f)
            {
                return a;
            }
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal Vector3 WorldCenter
        {
            get { return transform.TransformPoint(center); }
        }

        internal float WorldRadius
        {
            get { return radius * MaxAbs(transform.lossyScale); }
        }

        internal override Bounds WorldBounds()
        {
            return new Bounds(WorldCenter, Vector3.one * (2f * WorldRadius));
        }

        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 c = WorldCenter;
            float r = WorldRadius;
            Vector3 d = p - c;
            return d.sqrMagnitude <= r * r ? p : c + d.normalized * r;
        }

        internal override bool RayShape(Vector3 o, Vector3 d, float inflate, out float t, out Vector3 normal)
        {
            return RaySphere(o, d, WorldCenter, WorldRadius + inflate, out t, out normal);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal void Segment(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale;
            Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float axisScale = MathF.Abs(direction == 0 ? s.x : direction == 2 ? s.z : s.y);
            float sideScale = direction == 0 ? MathF.Max(MathF.Abs(s.y), MathF.Abs(s.z)) : direction == 2 ? MathF.Max(MathF.Abs(s.x), MathF.Abs(s.y)) : MathF.Max(MathF.Abs(s.x), MathF.Abs(s.z));
            r = radius * sideScale;
            float half = MathF.Max(0f, height * axisScale * 0.5f - r);
            Vector3 c = transform.TransformPoint(center);
            Vector3 dir = transform.rotation * axis;
            a = c - dir * half;
            b = c + dir * half;
        }

        internal override Bounds WorldBounds()
        {
            Segment(out Vector3 a, out Vector3 b, out float r);
            Bounds bounds = new Bounds(a, Vector3.one * (2f * r));
            bounds.Encapsulate(Vector3.Min(a, b) - Vector3.one * r);
            bounds.Encapsulate(Vector3.Max(a, b) + Vector3.one * r);
            return bounds;
        }

        internal override Vector3 Closest(Vector3 p)
        {
            Segment(out Vector3 a, out Vector3 b, out float r);
            Vector3 c = ClosestOnSegment(a, b, p);
            Vector3 d = p - c;
            return d.sqrMagnitude <= r * r ? p : c + d.normalized * r;
        }

        internal override bool RayShape(Vector3 o, Vector3 d, float inflate, out float t, out Vector3 normal)
        {
            Segment(out Vector3 a, out Vector3 b, out float r);
            r += inflate;
            t = float.MaxValue;
            normal = Vector3.zero;
            Vector3 oc = o - ClosestOnSegment(a, b, o);
            if (oc.sqrMagnitude <= r * r)
            {
                return false;
            }
            bool hit = false;
            if (RaySphere(o, d, a, r, out float ta, out Vector3 na))
            {
                hit = true;
                t = ta;
                normal = na;
            }
            if (RaySphere(o, d, b, r, out float tb, out Vector3 nb) && tb < t)
            {
                hit = true;
                t = tb;
                normal = nb;
            }
            Vector3 axis = b - a;
            float len = axis.magnitude;
            if (len > 1e-6f)
            {
                axis /= len;
                Vector3 m = o - a;
                Vector3 dp = d - axis * Vector3.Dot(d, axis);
                Vector3 mp = m - axis * Vector3.Dot(m, axis);
                float qa = Vector3.Dot(dp, dp);
                float qb = 2f * Vector3.Dot(dp, mp);
                float qc = Vector3.Dot(mp, mp) - r * r;
                float disc = qb * qb - 4f * qa * qc;
                if (qa > 1e-12f && disc >= 0f)
                {
                    float tc = (-qb - MathF.Sqrt(disc)) / (2f * qa);
                    float along = Vector3.Dot(m + d * tc, axis);
                    if (tc >= 0f && tc < t && along >= 0f && along <= len)
                    {
                        hit = true;
                        t = tc;
                        Vector3 p = o + d * tc;
                        normal = (p - (a + axis * along)).normalized;
                    }
                }
            }
            return hit;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal Vector3 WorldCenter
        {
            get { return transform.TransformPoint(center); }
        }

        internal Vector3 HalfExtents
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Vector3(MathF.Abs(size.x * s.x), MathF.Abs(size.y * s.y), MathF.Abs(size.z * s.z)) * 0.5f;
            }
        }

        internal override Bounds WorldBounds()
        {
            Quaternion q = transform.rotation;
            Vector3 h = HalfExtents;
            Vector3 ax = q * new Vector3(h.x, 0f, 0f);
            Vector3 ay = q * new Vector3(0f, h.y, 0f);
            Vector3 az = q * new Vector3(0f, 0f, h.z);
            Vector3 e = new Vector3(
                MathF.Abs(ax.x) + MathF.Abs(ay.x) + MathF.Abs(az.x),
                MathF.Abs(ax.y) + MathF.Abs(ay.y) + MathF.Abs(az.y),
                MathF.Abs(ax.z) + MathF.Abs(ay.z) + MathF.Abs(az.z));
            return new Bounds(WorldCenter, e * 2f);
        }

        internal Vector3 ToLocal(Vector3 p)
        {
            return Quaternion.Inverse(transform.rotation) * (p - WorldCenter);
        }

        internal Vector3 ToWorld(Vector3 local)
        {
            return WorldCenter + transform.rotation * local;
        }

        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 l = ToLocal(p);
            Vector3 h = HalfExtents;
            return ToWorld(new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z)));
        }

        internal override bool RayShape(Vector3 o, Vector3 d, float inflate, out float t, out Vector3 normal)
        {
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            Vector3 lo = inv * (o - WorldCenter);
            Vector3 ld = inv * d;
            Vector3 h = HalfExtents + Vector3.one * inflate;
            t = 0f;
            normal = Vector3.zero;
            float tmin = float.NegativeInfinity;
            float tmax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (MathF.Abs(ld[i]) < 1e-9f)
                {
                    if (lo[i] < -h[i] || lo[i] > h[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-h[i] - lo[i]) / ld[i];
                float t2 = (h[i] - lo[i]) / ld[i];
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                }
                if (t1 > tmin)
                {
                    tmin = t1;
                    axis = i;
                }
                tmax = MathF.Min(tmax, t2);
                if (tmin > tmax)
                {
                    return false;
                }
            }
            if (axis < 0 || tmin < 0f)
            {
                return false;
            }
            Vector3 n = Vector3.zero;
            n[axis] = ld[axis] > 0f ? -1f : 1f;
            t = tmin;
            normal = transform.rotation * n;
            return true;
        }
    }
}
