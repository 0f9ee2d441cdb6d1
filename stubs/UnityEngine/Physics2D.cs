// Stand-in for the Unity engine: 2D colliders (box, circle) in the x/y plane and the Physics2D.CircleCast query the
// research tree uses to find a leaf along the stick direction.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        [SerializeField] private Vector2 m_Offset;

        public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }

        /// <summary>Sweeps a circle of radius r from origin along dir (length 1) against the shape.</summary>
        internal virtual bool CircleCast(Vector2 origin, float r, Vector2 dir, float maxDistance, out float distance, out Vector2 normal)
        {
            // A Collider2D type that does not override this sweep is never hit by
            // Physics2D.CircleCast, while Unity tests every kind of 2D collider.
            distance = 0f;
            normal = Vector2.zero;
            return false;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        [SerializeField] private float m_Radius = 0.5f;

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override bool CircleCast(Vector2 origin, float r, Vector2 dir, float maxDistance, out float distance, out Vector2 normal)
        {
            Vector3 scale = transform.lossyScale;
            Vector2 c = transform.TransformPoint(offset);
            float rr = m_Radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y)) + r;
            Vector2 oc = origin - c;
            normal = -dir;
            distance = 0f;
            if (oc.sqrMagnitude <= rr * rr)
                return true;
            float hb = Vector2.Dot(oc, dir), hc = oc.sqrMagnitude - rr * rr;
            float disc = hb * hb - hc;
            if (disc < 0f)
                return false;
            distance = -hb - Mathf.Sqrt(disc);
            normal = (oc + dir * distance).normalized;
            return distance >= 0f && distance <= maxDistance;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 m_Size = Vector2.one;

        public Vector2 size { get { return m_Size; } set { m_Size = value; } }

        internal override bool CircleCast(Vector2 origin, float r, Vector2 dir, float maxDistance, out float distance, out Vector2 normal)
        {
            // The box is taken in its object's space (rotation about z and scale), grown by the circle's radius.
            Vector3 scale = transform.lossyScale;
            Quaternion rotation = transform.rotation;
            Vector2 center = transform.TransformPoint(offset);
            // Adding r to the half extents keeps the box's corners square, so a circle passing
            // close to a corner can be reported as a hit. Unity sweeps the circle against the
            // box's true shape and finds a later hit there, or none.
            Vector2 half = new Vector2(Mathf.Abs(m_Size.x * scale.x), Mathf.Abs(m_Size.y * scale.y)) * 0.5f + new Vector2(r, r);
            Quaternion inv = Quaternion.Inverse(rotation);
            Vector2 o = inv * (Vector3)(origin - center);
            Vector2 d = inv * (Vector3)dir;
            float t0 = float.NegativeInfinity, t1 = maxDistance;
            int axis = 0;
            float sign = 1f;
            normal = -dir;
            distance = 0f;
            for (int i = 0; i < 2; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < -half[i] || o[i] > half[i])
                        return false;
                    continue;
                }
                float near = (-half[i] - o[i]) / d[i], far = (half[i] - o[i]) / d[i];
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
            if (t0 > t1 || t1 < 0f)
                return false;
            if (t0 <= 0f)
                return true;
            distance = t0;
            Vector2 n = Vector2.zero;
            n[axis] = sign;
            normal = rotation * (Vector3)n;
            return true;
        }
    }

    public struct RaycastHit2D
    {
        private Collider2D m_Collider;
        private Vector2 m_Point;
        private Vector2 m_Normal;
        private float m_Distance;

        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance)
        {
            m_Collider = collider;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
        }

        public Collider2D collider { get { return m_Collider; } }

        public Vector2 point { get { return m_Point; } set { m_Point = value; } }

        public Vector2 normal { get { return m_Normal; } set { m_Normal = value; } }

        public float distance { get { return m_Distance; } set { m_Distance = value; } }

        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.m_Collider != null;
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>The nearest enabled 2D collider of an active object on the mask's layers that the swept circle
        /// touches (a collider the circle starts in is touched at distance 0).</summary>
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity,
                                              int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D best = default(RaycastHit2D);
            if (direction.sqrMagnitude < 1e-12f)
                return best;
            direction = direction.normalized;
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (c == null || !c.isActiveAndEnabled || (layerMask & (1 << c.gameObject.layer)) == 0)
                    continue;
                float d;
                Vector2 n;
                if (c.CircleCast(origin, radius, direction, distance, out d, out n) && (!best || d < best.distance))
                    best = new RaycastHit2D(c, origin + direction * d - n * radius, n, d);
            }
            return best;
        }
    }
}
