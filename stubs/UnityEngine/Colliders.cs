// Stand-in for the Unity engine: Collider and its shapes (sphere, box, capsule, terrain; MeshCollider.cs), Rigidbody.
// Colliders are plain geometry that the queries in Physics.cs test against; a Rigidbody keeps its values and only
// carries a body that was given a velocity along it (see Physics.Simulate). No collision response.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        public Collider()
        {
            Physics.Register(this);
        }

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        /// <summary>The Rigidbody on this object or on its nearest parent that has one, as in Unity.</summary>
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        /// <summary>World-space axis-aligned box around the shape.</summary>
        public Bounds bounds
        {
            get
            {
                PhysicsVolume v;
                return GetVolume(out v) ? v.Bounds() : new Bounds(transform.position, Vector3.zero);
            }
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Bounds b = bounds;
            return Vector3.Max(b.min, Vector3.Min(b.max, position));
        }

        /// <summary>True when the collider takes part in queries: enabled, on a live, active object.</summary>
        internal bool IsLive
        {
            get { return this != null && m_Enabled && gameObject.activeInHierarchy; }
        }

        /// <summary>The shape in world space as a convex volume; false for shapes that are not convex.</summary>
        internal virtual bool GetVolume(out PhysicsVolume volume)
        {
            volume = default(PhysicsVolume);
            return false;
        }

        internal virtual bool Overlaps(PhysicsVolume query)
        {
            PhysicsVolume v;
            return GetVolume(out v) && PhysicsVolume.Overlap(v, query);
        }

        /// <summary>Casts a ray against the shape grown by inflate (a sphere cast's radius).</summary>
        internal virtual bool Cast(Vector3 origin, Vector3 direction, float maxDistance, float inflate,
                                   out float distance, out Vector3 normal)
        {
            PhysicsVolume v;
            if (!GetVolume(out v))
            {
                distance = 0f;
                normal = Vector3.zero;
                return false;
            }
            return v.Cast(origin, direction, maxDistance, inflate, out distance, out normal);
        }

        internal static float MaxAbs(Vector3 v)
        {
            return Mathf.Max(Mathf.Abs(v.x), Mathf.Max(Mathf.Abs(v.y), Mathf.Abs(v.z)));
        }

        internal static Vector3 Abs(Vector3 v)
        {
            return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override bool GetVolume(out PhysicsVolume volume)
        {
            Vector3 c = transform.TransformPoint(m_Center);
            volume = PhysicsVolume.Round(c, c, m_Radius * MaxAbs(transform.lossyScale));
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private int m_Direction = 1;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        public float height { get { return m_Height; } set { m_Height = value; } }

        /// <summary>The axis the capsule lies along: 0 X, 1 Y, 2 Z.</summary>
        public int direction { get { return m_Direction; } set { m_Direction = value; } }

        internal override bool GetVolume(out PhysicsVolume volume)
        {
            Vector3 scale = Abs(transform.lossyScale);
            float along = m_Direction == 0 ? scale.x : (m_Direction == 2 ? scale.z : scale.y);
            float across = m_Direction == 0 ? Mathf.Max(scale.y, scale.z)
                         : (m_Direction == 2 ? Mathf.Max(scale.x, scale.y) : Mathf.Max(scale.x, scale.z));
            float r = m_Radius * across;
            // The segment between the centres of the end spheres, never shorter than a point.
            float halfSegment = Mathf.Max(0f, m_Height * along * 0.5f - r);
            Vector3 axis = m_Direction == 0 ? Vector3.right : (m_Direction == 2 ? Vector3.forward : Vector3.up);
            Vector3 c = transform.TransformPoint(m_Center);
            Vector3 d = transform.rotation * axis * halfSegment;
            volume = PhysicsVolume.Round(c - d, c + d, r);
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }

        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override bool GetVolume(out PhysicsVolume volume)
        {
            volume = PhysicsVolume.Box(transform.TransformPoint(m_Center), transform.rotation,
                                       Vector3.Scale(Abs(m_Size), Abs(transform.lossyScale)) * 0.5f);
            return true;
        }
    }

    /// <summary>A height field from its TerrainData, solid below the surface, placed at its object's position.</summary>
    public class TerrainCollider : Collider
    {
        [SerializeField] private TerrainData m_TerrainData;

        public TerrainData terrainData { get { return m_TerrainData; } set { m_TerrainData = value; } }

        private TerrainData Data
        {
            get
            {
                if (m_TerrainData != null)
                    return m_TerrainData;
                Terrain terrain = GetComponent<Terrain>();
                return terrain != null ? terrain.terrainData : null;
            }
        }

        internal override bool GetVolume(out PhysicsVolume volume)
        {
            TerrainData data = Data;
            if (data == null)
            {
                volume = default(PhysicsVolume);
                return false;
            }
            // Only the bounds are taken from this box; the tests below use the heights.
            Vector3 size = data.size;
            volume = PhysicsVolume.Box(transform.position + size * 0.5f, Quaternion.identity, size * 0.5f);
            return true;
        }

        /// <summary>World height of the surface at x/z, or false outside the terrain.</summary>
        private bool SurfaceY(float x, float z, out float y)
        {
            TerrainData data = Data;
            Vector3 p = transform.position;
            Vector3 size = data.size;
            y = p.y;
            if (x < p.x || z < p.z || x > p.x + size.x || z > p.z + size.z)
                return false;
            y = p.y + data.HeightAt(x - p.x, z - p.z);
            return true;
        }

        internal override bool Overlaps(PhysicsVolume query)
        {
            if (Data == null)
                return false;
            // The lowest points of the query volume are tested against the surface above them.
            Vector3[] points = query.LowPoints();
            for (int i = 0; i < points.Length; i++)
            {
                float y;
                if (SurfaceY(points[i].x, points[i].z, out y) && points[i].y <= y)
                    return true;
            }
            return false;
        }

        internal override bool Cast(Vector3 origin, Vector3 direction, float maxDistance, float inflate,
                                    out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.up;
            TerrainData data = Data;
            if (data == null)
                return false;
            // Only the part of the ray inside the terrain's box is searched: it marches in steps that cross half a
            // height-map cell (one step for a vertical ray) and narrows the first crossing down.
            PhysicsVolume box;
            GetVolume(out box);
            float t0, t1;
            // The box is widened by a millimetre: a flat surface lies on its floor, where a ray ending on it would
            // otherwise stop a rounding error short of it.
            if (!box.Clip(origin, direction, maxDistance, inflate + 1e-3f, out t0, out t1))
                return false;
            Vector3 size = data.size;
            float cell = Mathf.Max(0.01f, Mathf.Min(size.x, size.z) / Mathf.Max(1, data.heightmapResolution - 1));
            float across = new Vector2(direction.x, direction.z).magnitude;
            float step = across > 1e-6f ? Mathf.Max(cell * 0.5f / across, 1e-4f) : Mathf.Max(t1 - t0, 1e-4f);
            float y;
            if (t0 <= 0f && SurfaceY(origin.x, origin.z, out y) && origin.y - inflate <= y)
                return inflate > 0f;    // starts inside: a ray misses, a sphere cast touches at once
            float prev = t0;
            for (float t = t0; prev < t1; t += step)
            {
                t = Mathf.Min(t, t1);
                Vector3 p = origin + direction * t;
                if (SurfaceY(p.x, p.z, out y) && p.y - inflate <= y)
                {
                    float lo = prev, hi = t;
                    for (int i = 0; i < 20; i++)
                    {
                        float mid = (lo + hi) * 0.5f;
                        Vector3 m = origin + direction * mid;
                        if (SurfaceY(m.x, m.z, out y) && m.y - inflate <= y)
                            hi = mid;
                        else
                            lo = mid;
                    }
                    distance = hi;
                    Vector3 h = origin + direction * hi;
                    float y0, y1, y2;
                    SurfaceY(h.x, h.z, out y0);
                    if (!SurfaceY(h.x + cell, h.z, out y1))
                        y1 = y0;
                    if (!SurfaceY(h.x, h.z + cell, out y2))
                        y2 = y0;
                    normal = new Vector3(y0 - y1, cell, y0 - y2).normalized;
                    return true;
                }
                prev = t;
            }
            return false;
        }
    }

    public class Rigidbody : Component
    {
        [SerializeField] private bool m_UseGravity = true;
        [SerializeField] private bool m_IsKinematic;
        [SerializeField] private float m_Mass = 1f;
        private Vector3 m_Velocity;

        public Rigidbody()
        {
            Physics.Register(this);
        }

        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }

        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }

        public float mass { get { return m_Mass; } set { m_Mass = value; } }

        /// <summary>
        /// One fixed step of free flight. A body at rest stays where it is (as if it rested on the ground); a body
        /// that was given a velocity moves along it, under gravity when useGravity, until its velocity is set to zero.
        /// </summary>
        internal void Step(float deltaTime)
        {
            if (m_IsKinematic || m_Velocity == Vector3.zero || !gameObject.activeInHierarchy)
                return;
            if (m_UseGravity)
                m_Velocity += Physics.gravity * deltaTime;
            transform.position += m_Velocity * deltaTime;
        }
    }
}
