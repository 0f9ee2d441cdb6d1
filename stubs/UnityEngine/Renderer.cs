// Stand-in for the Unity engine: Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer, LineRenderer,
// TrailRenderer), MeshFilter and LODGroup/LOD. They keep what is set; nothing is drawn, but each frame tells a renderer
// whether it was seen (isVisible, OnBecameVisible/OnBecameInvisible), nothing being culled. Renderer.material gives
// the renderer its own copy of the shared material on first use, as Unity does; a renderer whose art was not
// given one starts with a blank material of its own.
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        bool _enabled = true;
        Material[] _sharedMaterials;
        ShadowCastingMode _shadowCastingMode = ShadowCastingMode.On;
        bool _receiveShadows = true;

        public bool enabled { get { return _enabled; } set { _enabled = value; } }

        // Whether the renderer was drawn in the last frame (Engine sets it as the frame is rendered).
        internal bool seen;

        /// <summary>Nothing is culled: a renderer is seen from the frame it is drawn in while it is enabled on an active
        /// object, as Unity gives it after rendering (OnBecameVisible/OnBecameInvisible tell the scripts on its object).</summary>
        public bool isVisible { get { return seen; } }

        internal bool drawn { get { return _enabled && !destroyed && gameObject.activeInHierarchy; } }

        public ShadowCastingMode shadowCastingMode { get { return _shadowCastingMode; } set { _shadowCastingMode = value; } }
        public bool receiveShadows { get { return _receiveShadows; } set { _receiveShadows = value; } }

        Material[] Shared()
        {
            if (_sharedMaterials == null)
                _sharedMaterials = new Material[] { new Material((Shader)null) { name = "Default-Material" } };
            return _sharedMaterials;
        }

        // The slot's material, replaced by a copy owned by this renderer unless it already is one.
        Material Instanced(Material[] shared, int i)
        {
            Material m = shared[i];
            if (m != null && m.instanceOwner != this)
            {
                m = new Material(m);
                m.name = shared[i].name + " (Instance)";
                m.instanceOwner = this;
                shared[i] = m;
            }
            return m;
        }

        public Material sharedMaterial
        {
            get { Material[] s = Shared(); return s.Length > 0 ? s[0] : null; }
            set { SetFirst(value); }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])Shared().Clone(); }
            set { _sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        public Material material
        {
            get
            {
                Material[] s = (Material[])Shared().Clone();
                if (s.Length == 0)
                    return null;
                Material m = Instanced(s, 0);
                _sharedMaterials = s;
                return m;
            }
            set
            {
                // A material handed over this way counts as this renderer's own copy.
                if (value != null && value.instanceOwner == null)
                    value.instanceOwner = this;
                SetFirst(value);
            }
        }

        public Material[] materials
        {
            get
            {
                Material[] s = (Material[])Shared().Clone();
                for (int i = 0; i < s.Length; i++)
                    Instanced(s, i);
                _sharedMaterials = s;
                return (Material[])s.Clone();
            }
            set { sharedMaterials = value; }
        }

        // The arrays are never changed in place: a clone of this renderer may hold the same array.
        void SetFirst(Material value)
        {
            Material[] s = (Material[])Shared().Clone();
            if (s.Length == 0)
                s = new Material[1];
            s[0] = value;
            _sharedMaterials = s;
        }

        /// <summary>World-space box around what the renderer draws.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local;
                if (!GetLocalBounds(out local))
                    return new Bounds(transform.position, Vector3.zero);
                if (!BoundsInLocalSpace)
                    return local;
                Vector3 min = local.min, max = local.max;
                Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
                    world.Encapsulate(transform.TransformPoint(corner));
                }
                return world;
            }
        }

        internal virtual bool GetLocalBounds(out Bounds local)
        {
            local = default(Bounds);
            return false;
        }

        internal virtual bool BoundsInLocalSpace { get { return true; } }
    }

    public class MeshRenderer : Renderer
    {
        internal override bool GetLocalBounds(out Bounds local)
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.sharedMesh : null;
            local = mesh != null ? mesh.bounds : default(Bounds);
            return mesh != null;
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        Mesh _sharedMesh;

        public Mesh sharedMesh { get { return _sharedMesh; } set { _sharedMesh = value; } }

        internal override bool GetLocalBounds(out Bounds local)
        {
            local = _sharedMesh != null ? _sharedMesh.bounds : default(Bounds);
            return _sharedMesh != null;
        }
    }

    /// <summary>Keeps its points; a new line has two, (0,0,0) and (0,0,1), as in Unity.</summary>
    public class LineRenderer : Renderer
    {
        Vector3[] _positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        bool _useWorldSpace = true;

        public bool useWorldSpace { get { return _useWorldSpace; } set { _useWorldSpace = value; } }

        public int positionCount
        {
            get { return _positions.Length; }
            set
            {
                Vector3[] p = new Vector3[Mathf.Max(0, value)];
                System.Array.Copy(_positions, p, Mathf.Min(p.Length, _positions.Length));
                _positions = p;
            }
        }

        public Vector3 GetPosition(int index) { return _positions[index]; }

        public void SetPosition(int index, Vector3 position)
        {
            Vector3[] p = (Vector3[])_positions.Clone();
            p[index] = position;
            _positions = p;
        }

        /// <summary>Sets the first positionCount points (positionCount is not changed).</summary>
        public void SetPositions(Vector3[] positions)
        {
            Vector3[] p = (Vector3[])_positions.Clone();
            System.Array.Copy(positions, p, Mathf.Min(p.Length, positions.Length));
            _positions = p;
        }

        public int GetPositions(Vector3[] positions)
        {
            int n = Mathf.Min(positions.Length, _positions.Length);
            System.Array.Copy(_positions, positions, n);
            return n;
        }

        internal override bool GetLocalBounds(out Bounds local)
        {
            local = default(Bounds);
            if (_positions.Length == 0)
                return false;
            local = new Bounds(_positions[0], Vector3.zero);
            for (int i = 1; i < _positions.Length; i++)
                local.Encapsulate(_positions[i]);
            return true;
        }

        internal override bool BoundsInLocalSpace { get { return !_useWorldSpace; } }
    }

    public class TrailRenderer : Renderer
    {
        float _time = 5f;

        public float time { get { return _time; } set { _time = value; } }

        /// <summary>Removes the trail's points; the stand-in keeps none.</summary>
        public void Clear() { }
    }

    public sealed class MeshFilter : Component
    {
        Mesh _sharedMesh;

        public Mesh sharedMesh { get { return _sharedMesh; } set { _sharedMesh = value; } }

        /// <summary>The filter's own mesh: the shared one is copied on first use, or a new one is made.</summary>
        public Mesh mesh
        {
            get
            {
                if (_sharedMesh == null)
                    _sharedMesh = new Mesh { instanceOwner = this };
                else if (_sharedMesh.instanceOwner != this)
                    _sharedMesh = _sharedMesh.Copy(this);
                return _sharedMesh;
            }
            set { _sharedMesh = value; }
        }
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.fadeTransitionWidth = 0f;
            this.renderers = renderers;
        }
    }

    /// <summary>Keeps its levels and the forced level (-1: chosen by distance); renderers are not switched.</summary>
    public class LODGroup : Component
    {
        bool _enabled = true;
        // Kept apart rather than as LOD[] so that a clone of the object gets its own renderers remapped.
        float[] _heights = new float[0];
        Renderer[][] _renderers = new Renderer[0][];
        int _forcedLod = -1;

        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public int lodCount { get { return _heights.Length; } }
        public int forcedLod { get { return _forcedLod; } }

        public LOD[] GetLODs()
        {
            LOD[] lods = new LOD[_heights.Length];
            for (int i = 0; i < lods.Length; i++)
                lods[i] = new LOD(_heights[i], _renderers[i] != null ? (Renderer[])_renderers[i].Clone() : new Renderer[0]);
            return lods;
        }

        public void SetLODs(LOD[] lods)
        {
            _heights = new float[lods.Length];
            _renderers = new Renderer[lods.Length][];
            for (int i = 0; i < lods.Length; i++)
            {
                _heights[i] = lods[i].screenRelativeTransitionHeight;
                _renderers[i] = lods[i].renderers != null ? (Renderer[])lods[i].renderers.Clone() : new Renderer[0];
            }
        }

        public void ForceLOD(int index) { _forcedLod = index; }
    }
}
