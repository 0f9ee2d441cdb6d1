// Stand-in for the Unity engine: the UI module types of UnityEngine (Canvas, CanvasGroup, CanvasRenderer, RectOffset,
// UIVertex, ICanvasRaycastFilter) and RectTransformUtility, whose screen/rect conversions do the real math from the
// RectTransform's rect and world placement and the camera's projection. Canvas and CanvasRenderer keep what is set.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public sealed class Canvas : Behaviour
    {
        private float m_ScaleFactor = 1f;

        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; }
        public bool pixelPerfect { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; }
        public int targetDisplay { get; set; }
        public float referencePixelsPerUnit { get; set; }

        public Canvas()
        {
            planeDistance = 100f;
            sortingLayerName = "Default";
            referencePixelsPerUnit = 100f;
        }

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value > 0f ? value : m_ScaleFactor; }
        }

        // The outermost canvas above (or on) this object.
        public Canvas rootCanvas
        {
            get
            {
                var canvases = GetComponentsInParent<Canvas>(true);
                return canvases.Length > 0 ? canvases[canvases.Length - 1] : this;
            }
        }

        public bool isRootCanvas { get { return rootCanvas == this; } }
    }

    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        private float m_Alpha = 1f;
        private bool m_Interactable = true;
        private bool m_BlocksRaycasts = true;
        private bool m_IgnoreParentGroups;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { if (m_Interactable != value) { m_Interactable = value; NotifyChildren(); } } }
        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { if (m_BlocksRaycasts != value) { m_BlocksRaycasts = value; NotifyChildren(); } } }
        public bool ignoreParentGroups { get { return m_IgnoreParentGroups; } set { if (m_IgnoreParentGroups != value) { m_IgnoreParentGroups = value; NotifyChildren(); } } }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return blocksRaycasts; }

        // The UI components below hear of the change (a Selectable re-evaluates whether it is interactable).
        private void NotifyChildren()
        {
            if (gameObject == null) return;
            foreach (var b in GetComponentsInChildren<UIBehaviour>(true)) b.CanvasGroupChanged();
        }
    }

    public sealed class CanvasRenderer : Component
    {
        private Color m_Color = Color.white;
        private Material m_Material;
        private Texture m_Texture;
        private Mesh m_Mesh;

        public bool cull { get; set; }
        public int materialCount { get; set; }
        /// <summary>
        /// This is always false here. In Unity, hasMoved reports whether the renderer has moved.
        /// </summary>
        public bool hasMoved { get { return false; } }

        public void SetColor(Color color) { m_Color = color; }
        public Color GetColor() { return m_Color; }
        public void SetAlpha(float alpha) { m_Color.a = alpha; }
        public float GetAlpha() { return m_Color.a; }

        // The alpha with the CanvasGroups above multiplied in (up to one that ignores its parents).
        public float GetInheritedAlpha()
        {
            float a = m_Color.a;
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g == null || !g.enabled) continue;
                a *= g.alpha;
                if (g.ignoreParentGroups) break;
            }
            return a;
        }

        public void SetMaterial(Material material, Texture texture)
        {
            m_Material = material;
            m_Texture = texture;
            if (materialCount < 1) materialCount = 1;
        }

        /// <summary>
        /// This stub keeps a single material, so every index overwrites the same one, and
        /// GetMaterial returns it for any index. Unity keeps a separate material for each index up
        /// to materialCount.
        /// </summary>
        public void SetMaterial(Material material, int index)
        {
            m_Material = material;
            if (materialCount <= index) materialCount = index + 1;
        }

        public Material GetMaterial() { return m_Material; }
        public Material GetMaterial(int index) { return m_Material; }
        public void SetTexture(Texture texture) { m_Texture = texture; }
        public Texture GetTexture() { return m_Texture; }
        public void SetMesh(Mesh mesh) { m_Mesh = mesh; }
        public Mesh GetMesh() { return m_Mesh; }

        public void Clear()
        {
            m_Mesh = null;
            m_Texture = null;
        }
    }

    [Serializable]
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }

        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public override string ToString() { return "RectOffset (l:" + left + " r:" + right + " t:" + top + " b:" + bottom + ")"; }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector2 uv0;
        public Vector2 uv1;
        public Vector2 uv2;
        public Vector2 uv3;

        public static UIVertex simpleVert = new UIVertex
        {
            position = Vector3.zero,
            normal = Vector3.back,
            tangent = new Vector4(1f, 0f, 0f, -1f),
            color = new Color32(255, 255, 255, 255),
            uv0 = Vector2.zero,
            uv1 = Vector2.zero,
            uv2 = Vector2.zero,
            uv3 = Vector2.zero
        };
    }

    public sealed class RectTransformUtility
    {
        private RectTransformUtility() { }

        // The point where the screen point's ray meets the rect's plane. With no camera (an overlay canvas) screen
        // space is world space, looking along +z.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Vector3 origin, direction;
            if (cam == null)
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
                direction = Vector3.forward;
            }
            else
            {
                Ray ray = cam.ScreenPointToRay(screenPoint);
                origin = ray.origin;
                direction = ray.direction;
            }
            Vector3 normal = rect.rotation * Vector3.back;
            float denom = Vector3.Dot(direction, normal);
            if (Mathf.Abs(denom) < 1e-6f) return false;
            float distance = Vector3.Dot(rect.position - origin, normal) / denom;
            if (cam != null && distance < 0f) return false;
            worldPoint = origin + direction * distance;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world)) return false;
            Vector3 local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            if (rect == null || !ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local)) return false;
            return rect.rect.Contains(local);
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 p = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(p.x, p.y);
        }

        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
        {
            if (cam != null) return cam.ScreenPointToRay(screenPos);
            Vector3 origin = new Vector3(screenPos.x, screenPos.y, 0f);
            origin.z -= 100f;
            return new Ray(origin, Vector3.forward);
        }
    }
}
