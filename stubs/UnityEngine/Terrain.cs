// Stand-in for the Unity engine: Terrain and TerrainData. Heights are a grid of normalised samples (0..1 of size.y)
// that the start can set with SetHeights; with none set the terrain is flat at its object's height.
namespace UnityEngine
{
    public class TerrainData : Object
    {
        private int m_Resolution = 33;
        private float[,] m_Heights;
        private Vector3 m_Size = new Vector3(1000f, 600f, 1000f);

        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        /// <summary>Samples a side of the height map; setting it clears the heights.</summary>
        public int heightmapResolution
        {
            get { return m_Resolution; }
            set
            {
                m_Resolution = Mathf.Max(2, value);
                m_Heights = null;
            }
        }

        /// <summary>Heights as [z, x], normalised to size.y.</summary>
        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            float[,] result = new float[height, width];
            for (int z = 0; z < height; z++)
                for (int x = 0; x < width; x++)
                    result[z, x] = m_Heights != null ? m_Heights[yBase + z, xBase + x] : 0f;
            return result;
        }

        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            if (m_Heights == null)
                m_Heights = new float[m_Resolution, m_Resolution];
            for (int z = 0; z < heights.GetLength(0) && yBase + z < m_Resolution; z++)
                for (int x = 0; x < heights.GetLength(1) && xBase + x < m_Resolution; x++)
                    m_Heights[yBase + z, xBase + x] = Mathf.Clamp01(heights[z, x]);
        }

        /// <summary>Height above the terrain's origin at normalised coordinates, interpolated between samples.</summary>
        public float GetInterpolatedHeight(float x, float y)
        {
            if (m_Heights == null)
                return 0f;
            float fx = Mathf.Clamp01(x) * (m_Resolution - 1), fz = Mathf.Clamp01(y) * (m_Resolution - 1);
            int x0 = Mathf.Min((int)fx, m_Resolution - 2), z0 = Mathf.Min((int)fz, m_Resolution - 2);
            float tx = fx - x0, tz = fz - z0;
            float h0 = Mathf.Lerp(m_Heights[z0, x0], m_Heights[z0, x0 + 1], tx);
            float h1 = Mathf.Lerp(m_Heights[z0 + 1, x0], m_Heights[z0 + 1, x0 + 1], tx);
            return Mathf.Lerp(h0, h1, tz) * m_Size.y;
        }

        /// <summary>Height above the terrain's origin at a point given relative to that origin.</summary>
        internal float HeightAt(float localX, float localZ)
        {
            return GetInterpolatedHeight(localX / m_Size.x, localZ / m_Size.z);
        }
    }

    public class Terrain : Behaviour
    {
        [SerializeField] private TerrainData m_TerrainData;
        [SerializeField] private float m_HeightmapPixelError = 5f;
        [SerializeField] private float m_BasemapDistance = 1000f;
        [SerializeField] private bool m_DrawTreesAndFoliage = true;

        /// <summary>The first enabled terrain of an active object.</summary>
        public static Terrain activeTerrain
        {
            get
            {
                foreach (Terrain t in FindObjectsOfType<Terrain>())
                {
                    if (t != null && t.isActiveAndEnabled)
                        return t;
                }
                return null;
            }
        }

        public TerrainData terrainData { get { return m_TerrainData; } set { m_TerrainData = value; } }

        public float heightmapPixelError { get { return m_HeightmapPixelError; } set { m_HeightmapPixelError = value; } }

        public float basemapDistance { get { return m_BasemapDistance; } set { m_BasemapDistance = value; } }

        public bool drawTreesAndFoliage { get { return m_DrawTreesAndFoliage; } set { m_DrawTreesAndFoliage = value; } }

        public Vector3 GetPosition()
        {
            return transform.position;
        }

        /// <summary>Height of the surface under a world position, relative to the terrain's own y (as in Unity).</summary>
        public float SampleHeight(Vector3 worldPosition)
        {
            if (m_TerrainData == null)
                return 0f;
            Vector3 p = transform.position;
            return m_TerrainData.HeightAt(worldPosition.x - p.x, worldPosition.z - p.z);
        }
    }
}
