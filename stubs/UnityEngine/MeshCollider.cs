// Stand-in for the Unity engine: MeshCollider, tested by the physics queries as the box of its mesh's bounds.
namespace UnityEngine
{
    /// <summary>Tested as the box of its mesh's bounds (convex or not).</summary>
    public class MeshCollider : Collider
    {
        [SerializeField] private Mesh m_Mesh;
        [SerializeField] private bool m_Convex;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

        public bool convex { get { return m_Convex; } set { m_Convex = value; } }

        internal override bool GetVolume(out PhysicsVolume volume)
        {
            if (m_Mesh == null)
            {
                volume = default(PhysicsVolume);
                return false;
            }
            Bounds b = m_Mesh.bounds;
            volume = PhysicsVolume.Box(transform.TransformPoint(b.center), transform.rotation,
                                       Vector3.Scale(b.extents, Abs(transform.lossyScale)));
            return true;
        }
    }
}
