// Stand-in for the Unity engine: the geometry under the physics queries (not a Unity type).
// A volume is either a rounded segment (a sphere when both ends meet, else a capsule) or an oriented box.
namespace UnityEngine
{
    internal struct PhysicsVolume
    {
        public bool isBox;
        public Vector3 a, b;            // rounded segment: its ends; box: a is the centre
        public float radius;            // rounded segment
        public Quaternion rotation;     // box
        public Vector3 half;            // box half extents

        public static PhysicsVolume Round(Vector3 a, Vector3 b, float radius)
        {
            PhysicsVolume v = default(PhysicsVolume);
            v.a = a;
            v.b = b;
            v.radius = radius;
            v.rotation = Quaternion.identity;
            return v;
        }

        public static PhysicsVolume Box(Vector3 center, Quaternion rotation, Vector3 half)
        {
            PhysicsVolume v = default(PhysicsVolume);
            v.isBox = true;
            v.a = center;
            v.b = center;
            v.rotation = rotation;
            v.half = half;
            return v;
        }

        public Bounds Bounds()
        {
            if (!isBox)
            {
                Bounds s = new Bounds((a + b) * 0.5f, Collider.Abs(b - a));
                s.Expand(radius * 2f);
                return s;
            }
            Vector3 ax = rotation * new Vector3(half.x, 0f, 0f);
            Vector3 ay = rotation * new Vector3(0f, half.y, 0f);
            Vector3 az = rotation * new Vector3(0f, 0f, half.z);
            Vector3 e = Collider.Abs(ax) + Collider.Abs(ay) + Collider.Abs(az);
            return new Bounds(a, e * 2f);
        }

        /// <summary>The lowest points of the volume (box corners, ends of the segment minus the radius).</summary>
        public Vector3[] LowPoints()
        {
            if (!isBox)
            {
                Vector3 down = Vector3.down * radius;
                return new Vector3[] { a + down, (a + b) * 0.5f + down, b + down };
            }
            Vector3[] points = new Vector3[9];
            int n = 0;
            for (int x = -1; x <= 1; x += 2)
                for (int y = -1; y <= 1; y += 2)
                    for (int z = -1; z <= 1; z += 2)
                        points[n++] = a + rotation * new Vector3(half.x * x, half.y * y, half.z * z);
            points[8] = a;
            return points;
        }

        /// <summary>The point of the volume nearest to p (p itself when inside).</summary>
        public Vector3 ClosestPoint(Vector3 p)
        {
            if (isBox)
            {
                Vector3 local = Quaternion.Inverse(rotation) * (p - a);
                local = Vector3.Max(-half, Vector3.Min(half, local));
                return a + rotation * local;
            }
            Vector3 c = ClosestOnSegment(a, b, p);
            Vector3 d = p - c;
            float m = d.magnitude;
            return m <= radius ? p : c + d * (radius / m);
        }

        public float Distance(Vector3 p)
        {
            return (ClosestPoint(p) - p).magnitude;
        }

        public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            if (len2 < 1e-12f)
                return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
        }

        /// <summary>The least distance from the segment a-b to the convex volume v, by a search along the
        /// segment (the distance to a convex set is convex along a line).</summary>
        private static float SegmentDistance(Vector3 a, Vector3 b, PhysicsVolume v)
        {
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 40 && hi - lo > 1e-5f; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (v.Distance(Vector3.Lerp(a, b, m1)) <= v.Distance(Vector3.Lerp(a, b, m2)))
                    hi = m2;
                else
                    lo = m1;
            }
            return v.Distance(Vector3.Lerp(a, b, (lo + hi) * 0.5f));
        }

        public static bool Overlap(PhysicsVolume p, PhysicsVolume q)
        {
            if (!p.isBox)
                return SegmentDistance(p.a, p.b, q) <= p.radius;
            if (!q.isBox)
                return SegmentDistance(q.a, q.b, p) <= q.radius;
            return BoxesOverlap(p, q);
        }

        /// <summary>Separating-axis test of two oriented boxes.</summary>
        private static bool BoxesOverlap(PhysicsVolume p, PhysicsVolume q)
        {
            Vector3[] pa = { p.rotation * Vector3.right, p.rotation * Vector3.up, p.rotation * Vector3.forward };
            Vector3[] qa = { q.rotation * Vector3.right, q.rotation * Vector3.up, q.rotation * Vector3.forward };
            Vector3 d = q.a - p.a;
            for (int i = 0; i < 15; i++)
            {
                Vector3 axis = i < 3 ? pa[i] : (i < 6 ? qa[i - 3] : Vector3.Cross(pa[(i - 6) / 3], qa[(i - 6) % 3]));
                if (axis.sqrMagnitude < 1e-8f)
                    continue;
                float rp = p.half.x * Mathf.Abs(Vector3.Dot(pa[0], axis)) + p.half.y * Mathf.Abs(Vector3.Dot(pa[1], axis))
                         + p.half.z * Mathf.Abs(Vector3.Dot(pa[2], axis));
                float rq = q.half.x * Mathf.Abs(Vector3.Dot(qa[0], axis)) + q.half.y * Mathf.Abs(Vector3.Dot(qa[1], axis))
                         + q.half.z * Mathf.Abs(Vector3.Dot(qa[2], axis));
                if (Mathf.Abs(Vector3.Dot(d, axis)) > rp + rq)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Casts a ray (direction of length 1) against the volume grown by inflate. A ray that starts inside misses,
        /// as in Unity; a sphere cast (inflate above 0) that starts inside touches at distance 0.
        /// </summary>
        public bool Cast(Vector3 origin, Vector3 direction, float maxDistance, float inflate,
                         out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = -direction;
            if (isBox)
            {
                float t0, t1;
                int axis;
                float sign;
                if (!Slabs(origin, direction, maxDistance, inflate, out t0, out t1, out axis, out sign))
                    return false;
                // A ray that starts inside or on the grown box gives false, as Unity's raycasts
                // skip colliders around their origin. With inflate above 0 the cast instead
                // reports a touch at distance 0 with normal -direction, which is how Unity's
                // SphereCastAll reports shapes overlapping at the start; Unity's single SphereCast
                // skips such shapes altogether.
                if (t0 <= 0f)
                    return inflate > 0f;
                distance = t0;
                Vector3 n = Vector3.zero;
                n[axis] = sign;
                normal = rotation * n;
                return true;
            }
            float r = radius + inflate;
            if ((ClosestOnSegment(a, b, origin) - origin).sqrMagnitude <= r * r)
                return inflate > 0f;
            float best = float.PositiveInfinity;
            Vector3 bestNormal = normal;
            // The body of the capsule: points at distance r from the line a-b, between the ends.
            Vector3 ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            if (len2 > 1e-12f)
            {
                Vector3 ao = origin - a;
                Vector3 dPerp = direction - ab * (Vector3.Dot(direction, ab) / len2);
                Vector3 oPerp = ao - ab * (Vector3.Dot(ao, ab) / len2);
                float qa = Vector3.Dot(dPerp, dPerp), qb = 2f * Vector3.Dot(dPerp, oPerp), qc = Vector3.Dot(oPerp, oPerp) - r * r;
                float disc = qb * qb - 4f * qa * qc;
                if (qa > 1e-12f && disc >= 0f)
                {
                    float t = (-qb - Mathf.Sqrt(disc)) / (2f * qa);
                    float s = Vector3.Dot(ao + direction * t, ab) / len2;
                    if (t >= 0f && s >= 0f && s <= 1f)
                    {
                        best = t;
                        bestNormal = (oPerp + dPerp * t).normalized;
                    }
                }
            }
            // The end spheres.
            for (int i = 0; i < 2; i++)
            {
                Vector3 c = i == 0 ? a : b;
                Vector3 oc = origin - c;
                float hb = Vector3.Dot(oc, direction), hc = Vector3.Dot(oc, oc) - r * r;
                float disc = hb * hb - hc;
                if (disc < 0f)
                    continue;
                float t = -hb - Mathf.Sqrt(disc);
                if (t >= 0f && t < best)
                {
                    best = t;
                    bestNormal = (oc + direction * t).normalized;
                }
            }
            if (best > maxDistance)
                return false;
            distance = best;
            normal = bestNormal;
            return true;
        }

        /// <summary>The stretch [t0, t1] of the ray (within maxDistance) inside the box grown by inflate.</summary>
        public bool Clip(Vector3 origin, Vector3 direction, float maxDistance, float inflate, out float t0, out float t1)
        {
            int axis;
            float sign;
            if (!Slabs(origin, direction, maxDistance, inflate, out t0, out t1, out axis, out sign))
                return false;
            t0 = Mathf.Max(0f, t0);
            return true;
        }

        private bool Slabs(Vector3 origin, Vector3 direction, float maxDistance, float inflate,
                           out float t0, out float t1, out int axis, out float sign)
        {
            Quaternion inv = Quaternion.Inverse(rotation);
            Vector3 o = inv * (origin - a);
            Vector3 d = inv * direction;
            t0 = float.NegativeInfinity;
            t1 = maxDistance;
            axis = 0;
            sign = 1f;
            for (int i = 0; i < 3; i++)
            {
                // Growing each half extent by inflate makes a larger box with square edges and
                // corners, not the rounded shape a swept sphere traces. A sphere cast near an edge
                // or corner therefore hits sooner here than against Unity's BoxCollider, or hits
                // where Unity misses. For example, with half extents of 1 and inflate 0.5, a ray
                // through (1.4, 1.4, 0) enters the grown box, yet that point lies about 0.57 from
                // the box, beyond the 0.5.
                float h = half[i] + inflate;
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < -h || o[i] > h)
                        return false;
                    continue;
                }
                float near = (-h - o[i]) / d[i], far = (h - o[i]) / d[i];
                float s = -1f;
                if (near > far)
                {
                    float tmp = near;
                    near = far;
                    far = tmp;
                    s = 1f;
                }
                if (near > t0)
                {
                    t0 = near;
                    axis = i;
                    sign = s;
                }
                t1 = Mathf.Min(t1, far);
            }
            return t0 <= t1 && t1 >= 0f;
        }
    }
}
