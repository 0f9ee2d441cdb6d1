// Stand-in for the Unity engine: Camera, with the real projection math (perspective and orthographic) between
// world, viewport and screen space. Nothing is drawn: rendering (each frame while enabled, or Render()) only raises
// the render callbacks and updates the culling groups that target the camera.
using System.Linq;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        public static CameraCallback onPreCull;
        public static CameraCallback onPreRender;
        public static CameraCallback onPostRender;

        float _fieldOfView = 60f;
        float _nearClipPlane = 0.3f;
        float _farClipPlane = 1000f;
        bool _orthographic;
        float _orthographicSize = 5f;
        float _aspect = -1f;
        float _depth;
        int _cullingMask = -1;
        Rect _rect = new Rect(0f, 0f, 1f, 1f);
        CameraClearFlags _clearFlags = CameraClearFlags.Skybox;
        Color _backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        RenderTexture _targetTexture;

        public float fieldOfView { get { return _fieldOfView; } set { _fieldOfView = value; } }
        public float nearClipPlane { get { return _nearClipPlane; } set { _nearClipPlane = value; } }
        public float farClipPlane { get { return _farClipPlane; } set { _farClipPlane = value; } }
        public bool orthographic { get { return _orthographic; } set { _orthographic = value; } }
        public float orthographicSize { get { return _orthographicSize; } set { _orthographicSize = value; } }
        public float depth { get { return _depth; } set { _depth = value; } }
        public int cullingMask { get { return _cullingMask; } set { _cullingMask = value; } }
        public CameraClearFlags clearFlags { get { return _clearFlags; } set { _clearFlags = value; } }
        public Color backgroundColor { get { return _backgroundColor; } set { _backgroundColor = value; } }
        public RenderTexture targetTexture { get { return _targetTexture; } set { _targetTexture = value; } }

        /// <summary>Normalized viewport rectangle on the screen (or the target texture).</summary>
        public Rect rect { get { return _rect; } set { _rect = value; } }

        public Rect pixelRect
        {
            get
            {
                float w = _targetTexture != null ? _targetTexture.width : Screen.width;
                float h = _targetTexture != null ? _targetTexture.height : Screen.height;
                return new Rect(_rect.x * w, _rect.y * h, _rect.width * w, _rect.height * h);
            }
        }

        public int pixelWidth { get { return Mathf.RoundToInt(pixelRect.width); } }
        public int pixelHeight { get { return Mathf.RoundToInt(pixelRect.height); } }

        /// <summary>Width over height; follows the pixel size until set, as in Unity (ResetAspect goes back).</summary>
        public float aspect
        {
            get
            {
                if (_aspect > 0f)
                    return _aspect;
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set { _aspect = value; }
        }

        public void ResetAspect() { _aspect = -1f; }

        /// <summary>The first enabled camera tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (c.enabled && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera"))
                        return c;
                }
                return null;
            }
        }

        /// <summary>The enabled cameras of active objects, by depth.</summary>
        public static Camera[] allCameras
        {
            get
            {
                return FindObjectsOfType<Camera>().Where(c => c.enabled && c.gameObject.activeInHierarchy).OrderBy(c => c._depth).ToArray();
            }
        }

        public static int allCamerasCount { get { return allCameras.Length; } }

        /// <summary>
        /// Renders one frame: raises onPreCull, updates the culling groups that target this camera (their
        /// onStateChanged events), then raises onPreRender and onPostRender. Nothing is drawn.
        /// </summary>
        public void Render()
        {
            if (onPreCull != null)
                onPreCull(this);
            CullingGroup.UpdateGroupsOf(this);
            if (onPreRender != null)
                onPreRender(this);
            if (onPostRender != null)
                onPostRender(this);
        }

        // Unity renders each enabled camera once a frame after the LateUpdates; here the camera's own LateUpdate does.
        void LateUpdate()
        {
            Render();
        }

        // ---- projection math ----
        // Camera space: x right, y up, z forward along the camera's view, in world units (scale ignored).

        Vector3 ToCameraSpace(Vector3 world)
        {
            return Quaternion.Inverse(transform.rotation) * (world - transform.position);
        }

        Vector3 FromCameraSpace(Vector3 local)
        {
            return transform.position + transform.rotation * local;
        }

        // Half the view's height and width at a distance of 1 (perspective) or absolute (orthographic).
        float HalfHeight { get { return _orthographic ? _orthographicSize : Mathf.Tan(_fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = ToCameraSpace(position);
            float halfH = HalfHeight;
            float halfW = halfH * aspect;
            float x, y;
            if (_orthographic)
            {
                x = c.x / halfW;
                y = c.y / halfH;
            }
            else
            {
                // Points behind the camera (z <= 0) mirror through it, as the homogeneous divide does.
                float z = Mathf.Abs(c.z) < 1e-7f ? 1e-7f : c.z;
                x = c.x / (z * halfW);
                y = c.y / (z * halfH);
            }
            return new Vector3((x + 1f) * 0.5f, (y + 1f) * 0.5f, c.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.width != 0f ? (position.x - r.x) / r.width : 0f, r.height != 0f ? (position.y - r.y) / r.height : 0f, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        /// <summary>z is the distance in front of the camera, in world units.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfH = HalfHeight;
            float halfW = halfH * aspect;
            float x = (position.x * 2f - 1f) * halfW;
            float y = (position.y * 2f - 1f) * halfH;
            if (!_orthographic)
            {
                x *= position.z;
                y *= position.z;
            }
            return FromCameraSpace(new Vector3(x, y, position.z));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        /// <summary>The ray starts on the near plane and goes through the viewport point.</summary>
        public Ray ViewportPointToRay(Vector3 position)
        {
            float halfH = HalfHeight;
            float halfW = halfH * aspect;
            float x = (position.x * 2f - 1f) * halfW;
            float y = (position.y * 2f - 1f) * halfH;
            if (_orthographic)
            {
                Vector3 origin = FromCameraSpace(new Vector3(x, y, _nearClipPlane));
                return new Ray(origin, transform.rotation * Vector3.forward);
            }
            Vector3 dir = transform.rotation * new Vector3(x, y, 1f);
            Vector3 start = FromCameraSpace(new Vector3(x * _nearClipPlane, y * _nearClipPlane, _nearClipPlane));
            return new Ray(start, dir.normalized);
        }

        /// <summary>Whether a sphere reaches into the view between the clip planes.</summary>
        internal bool SphereInView(Vector3 center, float radius)
        {
            Vector3 c = ToCameraSpace(center);
            if (c.z < _nearClipPlane - radius || c.z > _farClipPlane + radius)
                return false;
            float halfH = HalfHeight;
            float halfW = halfH * aspect;
            if (_orthographic)
                return Mathf.Abs(c.x) <= halfW + radius && Mathf.Abs(c.y) <= halfH + radius;
            // Distance to a side plane through the camera with slope s is (|x| - z*s) / sqrt(1 + s*s).
            return Mathf.Abs(c.x) - c.z * halfW <= radius * Mathf.Sqrt(1f + halfW * halfW)
                && Mathf.Abs(c.y) - c.z * halfH <= radius * Mathf.Sqrt(1f + halfH * halfH);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }
    }
}
