// Stand-in for the Unity engine: uGUI CanvasScaler (sets its root canvas's scaleFactor from the screen size each
// frame, real) and GraphicRaycaster (hits the raycast-target graphics of its canvas whose rect holds the screen
// point, topmost first).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        [SerializeField] protected ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] protected float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] protected float m_ScaleFactor = 1f;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] protected float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
        public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); } }
        public ScreenMatchMode screenMatchMode { get { return m_ScreenMatchMode; } set { m_ScreenMatchMode = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }

        public Vector2 referenceResolution
        {
            get { return m_ReferenceResolution; }
            set
            {
                // Sizes below this would divide by nearly zero.
                const float min = 0.00001f;
                m_ReferenceResolution = new Vector2(Mathf.Max(min, value.x), Mathf.Max(min, value.y));
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Handle();
        }

        protected virtual void Update() { Handle(); }

        protected virtual void Handle()
        {
            var canvas = GetComponent<Canvas>();
            // Unity also handles a world-space root canvas here by setting its dynamic pixels per
            // unit, but this stub leaves such a canvas untouched.
            if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace) return;
            // ConstantPhysicalSize takes the fixed scaleFactor here, just like ConstantPixelSize,
            // whereas Unity derives the scale from the screen DPI.
            canvas.scaleFactor = m_UiScaleMode == ScaleMode.ScaleWithScreenSize ? ScreenSizeScale() : m_ScaleFactor;
            canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit;
        }

        // Width and height ratios to the reference resolution, blended on a log scale by matchWidthOrHeight
        // (0 follows the width, 1 the height), or the smaller / larger ratio for Expand / Shrink.
        private float ScreenSizeScale()
        {
            float rw = Screen.width / m_ReferenceResolution.x;
            float rh = Screen.height / m_ReferenceResolution.y;
            if (rw <= 0f || rh <= 0f) return 1f;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand: return Mathf.Min(rw, rh);
                case ScreenMatchMode.Shrink: return Mathf.Max(rw, rh);
                default:
                    double logW = Math.Log(rw, 2.0);
                    double logH = Math.Log(rh, 2.0);
                    double blend = logW + (logH - logW) * Mathf.Clamp01(m_MatchWidthOrHeight);
                    return (float)Math.Pow(2.0, blend);
            }
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects { None = 0, TwoD = 1, ThreeD = 2, All = 3 }

        [SerializeField] private bool m_IgnoreReversedGraphics = true;
        /// <summary>
        /// This value is only stored: Raycast never reads it, so no 2D or 3D physics object blocks
        /// a hit here, unlike Unity.
        /// </summary>
        [SerializeField] private BlockingObjects m_BlockingObjects = BlockingObjects.None;

        public bool ignoreReversedGraphics { get { return m_IgnoreReversedGraphics; } set { m_IgnoreReversedGraphics = value; } }
        public BlockingObjects blockingObjects { get { return m_BlockingObjects; } set { m_BlockingObjects = value; } }

        private Canvas canvas { get { return GetComponent<Canvas>(); } }

        public override int sortOrderPriority
        {
            get
            {
                var c = canvas;
                return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.sortingOrder : base.sortOrderPriority;
            }
        }

        public override Camera eventCamera
        {
            get
            {
                var c = canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay) return null;
                if (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null) return null;
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var c = canvas;
            if (c == null) return;
            Camera cam = eventCamera;
            Vector3 view = cam == null ? Vector3.forward : cam.transform.rotation * Vector3.forward;
            int depth = 0;
            // Hits are appended in hierarchy order and not sorted, whereas Unity orders them by
            // renderer depth, topmost first. Here depth counts every graphic visited, including
            // skipped ones.
            foreach (var g in c.GetComponentsInChildren<Graphic>())
            {
                depth++;
                if (!g.raycastTarget || !g.IsActive() || g.rectTransform == null) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, cam)) continue;
                if (m_IgnoreReversedGraphics && Vector3.Dot(view, g.transform.rotation * Vector3.forward) <= 0f) continue;
                if (!g.Raycast(eventData.position, cam)) continue;
                // Distance here runs from the camera to the graphic's pivot, while Unity measures
                // along the ray to the graphic's plane.
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    distance = cam == null ? 0f : Vector3.Distance(cam.transform.position, g.transform.position),
                    screenPosition = eventData.position,
                    index = resultAppendList.Count,
                    depth = depth,
                    sortingLayer = c.sortingLayerID,
                    sortingOrder = c.sortingOrder
                });
            }
        }
    }
}
