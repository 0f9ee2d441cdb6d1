// Stand-in for the Unity engine: uGUI graphics (Graphic, MaskableGraphic, Image, RawImage, Text) and VertexHelper.
// They keep their values; marking a graphic dirty rebuilds it at once (OnPopulateMesh into a VertexHelper,
// UpdateMaterial into the CanvasRenderer), so the game's overrides run as they would before the canvas draws.
// Cross-fades set the end value at once.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        [NonSerialized] private CanvasRenderer m_CanvasRenderer;
        // Scratch geometry shared by all graphics, filled by each rebuild.
        private static readonly VertexHelper s_VertexHelper = new VertexHelper();
        [NonSerialized] private bool m_Rebuilding;

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value) return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

        // No built-in UI material exists here: a graphic without one of its own has none.
        public virtual Material defaultMaterial { get { return null; } }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set
            {
                if (m_Material == value) return;
                m_Material = value;
                SetMaterialDirty();
            }
        }

        /// <summary>
        /// Mask-style material modifiers are not applied: this returns material as is, while Unity
        /// passes it through each IMaterialModifier on the object.
        /// </summary>
        public virtual Material materialForRendering { get { return material; } }

        public virtual Texture mainTexture { get { return null; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null) m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                }
                return m_CanvasRenderer;
            }
        }

        public virtual void SetAllDirty()
        {
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetVerticesDirty()
        {
            if (!IsActive() || m_Rebuilding) return;
            m_Rebuilding = true;
            try { UpdateGeometry(); }
            finally { m_Rebuilding = false; }
        }

        public virtual void SetMaterialDirty()
        {
            if (!IsActive() || m_Rebuilding) return;
            m_Rebuilding = true;
            try { UpdateMaterial(); }
            finally { m_Rebuilding = false; }
        }

        protected virtual void UpdateGeometry()
        {
            if (rectTransform == null) return;
            // The filled VertexHelper is never handed to the CanvasRenderer, and IMeshModifier
            // components such as Shadow or Outline are not run, though Unity does both after
            // OnPopulateMesh.
            OnPopulateMesh(s_VertexHelper);
        }

        protected virtual void UpdateMaterial()
        {
            if (!IsActive()) return;
            canvasRenderer.materialCount = 1;
            canvasRenderer.SetMaterial(materialForRendering, 0);
            canvasRenderer.SetTexture(mainTexture);
        }

        // A quad over the rect in the graphic's color.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = GetPixelAdjustedRect();
            Color32 c = color;
            vh.AddVert(new Vector3(r.xMin, r.yMin, 0f), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax, 0f), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax, 0f), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin, 0f), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        public Rect GetPixelAdjustedRect()
        {
            // There is no pixel snapping here, whereas Unity rounds this rect to whole pixels when
            // the canvas is pixel perfect.
            return rectTransform != null ? rectTransform.rect : new Rect();
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            Color current = canvasRenderer.GetColor();
            Color next = useRGB ? targetColor : current;
            next.a = useAlpha ? targetColor.a : current.a;
            canvasRenderer.SetColor(next);
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);
        }

        // Whether a raycast at sp is let through by the filters (CanvasGroups, images) on this object and above.
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var c in t.GetComponents<Component>())
                {
                    var filter = c as ICanvasRaycastFilter;
                    if (filter == null) continue;
                    var b = c as Behaviour;
                    if (b != null && !b.enabled) continue;
                    var group = c as CanvasGroup;
                    // Unity also ends the walk at a Canvas with overrideSorting; here only a
                    // CanvasGroup that ignores parent groups ends it.
                    if (group != null && group.ignoreParentGroups) stop = true;
                    if (!filter.IsRaycastLocationValid(sp, eventCamera)) return false;
                }
                if (stop) break;
            }
            return true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            if (m_CanvasRenderer != null) m_CanvasRenderer.Clear();
            base.OnDisable();
        }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] private bool m_Maskable = true;

        public bool maskable
        {
            get { return m_Maskable; }
            set
            {
                if (m_Maskable == value) return;
                m_Maskable = value;
                SetMaterialDirty();
            }
        }
    }

    public class Image : MaskableGraphic, ICanvasRaycastFilter
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        [SerializeField] private Sprite m_Sprite;
        [NonSerialized] private Sprite m_OverrideSprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private bool m_FillCenter = true;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private bool m_FillClockwise = true;
        [SerializeField] private int m_FillOrigin;
        private float m_AlphaHitTestMinimumThreshold;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value) return;
                m_Sprite = value;
                SetAllDirty();
            }
        }

        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; }
            set
            {
                if (m_OverrideSprite == value) return;
                m_OverrideSprite = value;
                SetAllDirty();
            }
        }

        public Type type { get { return m_Type; } set { if (m_Type != value) { m_Type = value; SetVerticesDirty(); } } }
        public bool preserveAspect { get { return m_PreserveAspect; } set { if (m_PreserveAspect != value) { m_PreserveAspect = value; SetVerticesDirty(); } } }
        public bool fillCenter { get { return m_FillCenter; } set { if (m_FillCenter != value) { m_FillCenter = value; SetVerticesDirty(); } } }
        public FillMethod fillMethod { get { return m_FillMethod; } set { if (m_FillMethod != value) { m_FillMethod = value; SetVerticesDirty(); } } }
        public bool fillClockwise { get { return m_FillClockwise; } set { if (m_FillClockwise != value) { m_FillClockwise = value; SetVerticesDirty(); } } }
        public int fillOrigin { get { return m_FillOrigin; } set { if (m_FillOrigin != value) { m_FillOrigin = value; SetVerticesDirty(); } } }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (m_FillAmount == v) return;
                m_FillAmount = v;
                SetVerticesDirty();
            }
        }

        public float alphaHitTestMinimumThreshold { get { return m_AlphaHitTestMinimumThreshold; } set { m_AlphaHitTestMinimumThreshold = value; } }

        /// <summary>
        /// With no sprite this gives null, whereas Unity falls back to the material's texture or a
        /// white texture.
        /// </summary>
        public override Texture mainTexture { get { return overrideSprite != null ? overrideSprite.texture : null; } }

        // The placeholder art is opaque, so every point of the rect passes any threshold up to 1.
        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
        {
            return m_AlphaHitTestMinimumThreshold <= 1f;
        }

        // A filled image covers the part of its rect given by fillAmount (a linear fill along its axis; radial fills
        // keep the whole quad).
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            base.OnPopulateMesh(vh);
            // Sliced, tiled and preserveAspect images draw the plain quad of the rect, without the
            // sprite borders or sprite UVs that Unity uses.
            if (m_Type != Type.Filled || (m_FillMethod != FillMethod.Horizontal && m_FillMethod != FillMethod.Vertical)) return;
            Rect r = GetPixelAdjustedRect();
            for (int i = 0; i < vh.currentVertCount; i++)
            {
                UIVertex v = new UIVertex();
                vh.PopulateUIVertex(ref v, i);
                if (m_FillMethod == FillMethod.Horizontal)
                {
                    float from = m_FillOrigin == 0 ? r.xMin : r.xMax;
                    // Only positions shrink, and UVs stay those of the full quad, while Unity
                    // crops the UVs with the fill so the sprite is cut rather than squeezed. For
                    // example, with fillAmount 0.5, origin 0 and rect x from -50 to 50, the vertex
                    // at 50 moves to -50 + 100 * 0.5 = 0.
                    v.position.x = from + (v.position.x - from) * m_FillAmount;
                }
                else
                {
                    float from = m_FillOrigin == 0 ? r.yMin : r.yMax;
                    v.position.y = from + (v.position.y - from) * m_FillAmount;
                }
                vh.SetUIVertex(v, i);
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get { return m_Texture; }
            set
            {
                if (m_Texture == value) return;
                m_Texture = value;
                SetVerticesDirty();
                SetMaterialDirty();
            }
        }

        /// <summary>
        /// uvRect only dirties the vertices: the quad keeps UVs 0 to 1, unlike Unity, which maps
        /// them to this rect. With no texture, mainTexture is null rather than white.
        /// </summary>
        public Rect uvRect
        {
            get { return m_UVRect; }
            set
            {
                if (m_UVRect.Equals(value)) return;
                m_UVRect = value;
                SetVerticesDirty();
            }
        }

        public override Texture mainTexture { get { return m_Texture; } }
    }

    /// <summary>
    /// Text draws a single quad in its color rather than glyphs, and its mainTexture stays null
    /// rather than being the font texture as in Unity.
    /// </summary>
    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private Font m_Font;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private TextAnchor m_Alignment;
        [SerializeField] private float m_LineSpacing = 1f;
        [SerializeField] private bool m_RichText = true;
        [SerializeField] private bool m_BestFit;

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? string.Empty;
                if (m_Text == v) return;
                m_Text = v;
                SetVerticesDirty();
            }
        }

        public Font font { get { return m_Font; } set { if (m_Font != value) { m_Font = value; SetAllDirty(); } } }
        public int fontSize { get { return m_FontSize; } set { if (m_FontSize != value) { m_FontSize = value; SetVerticesDirty(); } } }
        public TextAnchor alignment { get { return m_Alignment; } set { if (m_Alignment != value) { m_Alignment = value; SetVerticesDirty(); } } }
        public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; } }
        public bool supportRichText { get { return m_RichText; } set { m_RichText = value; } }
        public bool resizeTextForBestFit { get { return m_BestFit; } set { m_BestFit = value; } }
    }

    public class VertexHelper : IDisposable
    {
        private readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        private readonly List<int> m_Indices = new List<int>();

        public int currentVertCount { get { return m_Vertices.Count; } }
        public int currentIndexCount { get { return m_Indices.Count; } }

        public void Clear()
        {
            m_Vertices.Clear();
            m_Indices.Clear();
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = m_Vertices[i]; }
        public void SetUIVertex(UIVertex vertex, int i) { m_Vertices[i] = vertex; }

        public void AddVert(UIVertex v) { m_Vertices.Add(v); }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            UIVertex v = UIVertex.simpleVert;
            v.position = position;
            v.color = color;
            v.uv0 = uv0;
            m_Vertices.Add(v);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }

        public void AddUIVertexQuad(UIVertex[] verts)
        {
            int start = currentVertCount;
            for (int i = 0; i < 4; i++) AddVert(verts[i]);
            AddTriangle(start, start + 1, start + 2);
            AddTriangle(start + 2, start + 3, start);
        }

        // The vertices of every triangle in order (three per triangle).
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int i in m_Indices) stream.Add(m_Vertices[i]);
        }

        public void Dispose() { Clear(); }
    }
}
