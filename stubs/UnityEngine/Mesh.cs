// Stand-in for the Unity engine: Mesh, which keeps its vertex data. Setting the vertices recomputes the bounds,
// as in Unity; the arrays handed in and out are copies.
namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Vector3[] _normals = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        Color[] _colors = new Color[0];
        int[] _triangles = new int[0];
        Bounds _bounds;

        // The filter that made this copy for itself (see MeshFilter.mesh).
        internal Object instanceOwner;

        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set
            {
                _vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                RecalculateBounds();
            }
        }

        public Vector3[] normals { get { return (Vector3[])_normals.Clone(); } set { _normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; } }
        public Vector2[] uv { get { return (Vector2[])_uv.Clone(); } set { _uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; } }
        public Color[] colors { get { return (Color[])_colors.Clone(); } set { _colors = value != null ? (Color[])value.Clone() : new Color[0]; } }
        public int[] triangles { get { return (int[])_triangles.Clone(); } set { _triangles = value != null ? (int[])value.Clone() : new int[0]; } }
        public int vertexCount { get { return _vertices.Length; } }
        public Bounds bounds { get { return _bounds; } set { _bounds = value; } }

        public void Clear()
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _uv = new Vector2[0];
            _colors = new Color[0];
            _triangles = new int[0];
            _bounds = new Bounds();
        }

        /// <summary>A hint for frequent updates in Unity; nothing to do here.</summary>
        public void MarkDynamic() { }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                _bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(_vertices[0], Vector3.zero);
            for (int i = 1; i < _vertices.Length; i++)
                b.Encapsulate(_vertices[i]);
            _bounds = b;
        }

        internal Mesh Copy(Object owner)
        {
            Mesh m = new Mesh();
            m.name = name + " Instance";
            m._vertices = _vertices;
            m._normals = _normals;
            m._uv = _uv;
            m._colors = _colors;
            m._triangles = _triangles;
            m._bounds = _bounds;
            m.instanceOwner = owner;
            return m;
        }
    }
}
