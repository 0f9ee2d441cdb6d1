// Stand-in for Volumetric Fog & Mist (namespace VolumetricFogAndMist), an outside Unity asset that is not here,
// in the studio's modified copy (the AL_* members). The fog keeps its settings; the fog-of-war texture is real:
// fogOfWarTextureSize pixels a side over fogOfWarSize around fogOfWarCenter, alpha 1 where there is fog, written by
// AL_SetFogOfWarAlpha / ResetFogOfWarAlpha with a soft edge AL_fogOfWarVoidFalloffDistance wide. Nothing is drawn.
using UnityEngine;

namespace VolumetricFogAndMist
{
    public class VolumetricFog : MonoBehaviour
    {
        [SerializeField] float m_baselineHeight;
        [SerializeField] Vector3 m_fogVoidPosition;
        [SerializeField] float m_fogVoidRadius;
        [SerializeField] float m_fogVoidFallOff = 1f;
        [SerializeField] float m_fogVoidDepth;
        [SerializeField] float m_fogVoidHeight;
        [SerializeField] bool m_fogOfWarEnabled;
        [SerializeField] Vector3 m_fogOfWarCenter;
        [SerializeField] Vector3 m_fogOfWarSize = new Vector3(1024f, 0f, 1024f);
        [SerializeField] int m_fogOfWarTextureSize = 256;
        Texture2D m_fogOfWarTexture;
        Color[] m_fogOfWarPixels;

        public float baselineHeight { get { return m_baselineHeight; } set { m_baselineHeight = value; } }
        public Vector3 fogVoidPosition { get { return m_fogVoidPosition; } set { m_fogVoidPosition = value; } }
        public float fogVoidRadius { get { return m_fogVoidRadius; } set { m_fogVoidRadius = value; } }
        public float fogVoidFallOff { get { return m_fogVoidFallOff; } set { m_fogVoidFallOff = value; } }
        public float fogVoidDepth { get { return m_fogVoidDepth; } set { m_fogVoidDepth = value; } }
        public float fogVoidHeight { get { return m_fogVoidHeight; } set { m_fogVoidHeight = value; } }
        public Vector3 fogOfWarCenter { get { return m_fogOfWarCenter; } set { m_fogOfWarCenter = value; } }
        public Vector3 fogOfWarSize { get { return m_fogOfWarSize; } set { m_fogOfWarSize = value; } }
        public float AL_fogOfWarVoidFalloffDistance { get; set; }
        public float AL_fogOfWarVoidFalloffPower { get; set; } = 1f;

        /// <summary>Turning the fog of war on makes its texture (all fog) if there is none.</summary>
        public bool fogOfWarEnabled
        {
            get { return m_fogOfWarEnabled; }
            set { m_fogOfWarEnabled = value; if (value && m_fogOfWarTexture == null) MakeTexture(); }
        }

        /// <summary>Side of the square texture in pixels; a new size makes a new texture (all fog).</summary>
        public int fogOfWarTextureSize
        {
            get { return m_fogOfWarTextureSize; }
            set
            {
                int size = Mathf.Max(1, value);
                bool changed = size != m_fogOfWarTextureSize;
                m_fogOfWarTextureSize = size;
                if (changed || (m_fogOfWarEnabled && m_fogOfWarTexture == null))
                    MakeTexture();
            }
        }

        public Texture2D AL_fogOfWarTexture
        {
            get { return m_fogOfWarTexture; }
        }

        /// <summary>Sets the fog's alpha inside the circle; the soft edge blends toward it, never adding fog.</summary>
        public void AL_SetFogOfWarAlpha(Vector3 worldPosition, float radius, float fogAlpha)
        {
            Paint(worldPosition, radius, fogAlpha, false);
        }

        /// <summary>Puts the fog back (alpha 1) inside the circle; a soft edge outside it thins to the given alpha, never removing fog.</summary>
        public void ResetFogOfWarAlpha(Vector3 worldPosition, float radius, float edgeAlpha)
        {
            Paint(worldPosition, radius, edgeAlpha, true);
        }

        void MakeTexture()
        {
            int n = m_fogOfWarTextureSize;
            m_fogOfWarTexture = new Texture2D(n, n);
            m_fogOfWarPixels = new Color[n * n];
            for (int i = 0; i < m_fogOfWarPixels.Length; i++)
                m_fogOfWarPixels[i] = new Color(1f, 1f, 1f, 1f);
            m_fogOfWarTexture.SetPixels(m_fogOfWarPixels);
            m_fogOfWarTexture.Apply();
        }

        void Paint(Vector3 worldPosition, float radius, float alpha, bool restore)
        {
            if (m_fogOfWarTexture == null)
                MakeTexture();
            int n = m_fogOfWarTextureSize;
            float sizeX = Mathf.Max(m_fogOfWarSize.x, 0.0001f);
            float sizeZ = Mathf.Max(m_fogOfWarSize.z, 0.0001f);
            // Clearing softens the circle's inner rim; restoring covers the whole circle and softens outside it.
            float falloff = Mathf.Max(0f, AL_fogOfWarVoidFalloffDistance);
            if (restore)
                radius += falloff;
            else
                falloff = Mathf.Min(falloff, radius);
            float inner = radius - falloff;
            float power = AL_fogOfWarVoidFalloffPower > 0f ? AL_fogOfWarVoidFalloffPower : 1f;
            int x0 = Mathf.Max(0, Mathf.FloorToInt(((worldPosition.x - radius) - (m_fogOfWarCenter.x - sizeX * 0.5f)) / sizeX * n));
            int x1 = Mathf.Min(n - 1, Mathf.CeilToInt(((worldPosition.x + radius) - (m_fogOfWarCenter.x - sizeX * 0.5f)) / sizeX * n));
            int z0 = Mathf.Max(0, Mathf.FloorToInt(((worldPosition.z - radius) - (m_fogOfWarCenter.z - sizeZ * 0.5f)) / sizeZ * n));
            int z1 = Mathf.Min(n - 1, Mathf.CeilToInt(((worldPosition.z + radius) - (m_fogOfWarCenter.z - sizeZ * 0.5f)) / sizeZ * n));
            for (int z = z0; z <= z1; z++)
            {
                for (int x = x0; x <= x1; x++)
                {
                    // World position of the pixel's centre.
                    float wx = m_fogOfWarCenter.x - sizeX * 0.5f + (x + 0.5f) * sizeX / n;
                    float wz = m_fogOfWarCenter.z - sizeZ * 0.5f + (z + 0.5f) * sizeZ / n;
                    float d = Mathf.Sqrt((wx - worldPosition.x) * (wx - worldPosition.x) + (wz - worldPosition.z) * (wz - worldPosition.z));
                    if (d > radius)
                        continue;
                    // 0 inside the inner disc, rising to 1 at the circle's edge.
                    float edge = d <= inner || falloff <= 0f ? 0f : Mathf.Pow((d - inner) / falloff, power);
                    int i = z * n + x;
                    Color c = m_fogOfWarPixels[i];
                    if (restore)
                        c.a = Mathf.Max(c.a, Mathf.Lerp(1f, alpha, edge));
                    else
                        c.a = Mathf.Min(c.a, Mathf.Lerp(alpha, c.a, edge));
                    m_fogOfWarPixels[i] = c;
                }
            }
            m_fogOfWarTexture.SetPixels(m_fogOfWarPixels);
            m_fogOfWarTexture.Apply();
        }
    }
}
