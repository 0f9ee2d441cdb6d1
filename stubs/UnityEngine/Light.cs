// Stand-in for the Unity engine: Light, Projector, TextMesh and Font. They keep what is set; nothing is lit,
// projected or drawn.
namespace UnityEngine
{
    /// <summary>
    /// Unity's LightType also has Disc (4), an area light this enum lacks, so casting 4 gives an
    /// unnamed value here.
    /// </summary>
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }

    public sealed class Light : Behaviour
    {
        LightType _type = LightType.Point;
        Color _color = new Color(1f, 1f, 1f, 1f);
        float _intensity = 1f;
        float _range = 10f;

        public LightType type { get { return _type; } set { _type = value; } }
        public Color color { get { return _color; } set { _color = value; } }
        public float intensity { get { return _intensity; } set { _intensity = value; } }
        public float range { get { return _range; } set { _range = value; } }
    }

    public sealed class Projector : Behaviour
    {
        float _nearClipPlane = 0.1f;
        float _farClipPlane = 100f;
        float _fieldOfView = 60f;
        float _aspectRatio = 1f;
        bool _orthographic;
        float _orthographicSize = 10f;
        Material _material;

        public float nearClipPlane { get { return _nearClipPlane; } set { _nearClipPlane = value; } }
        public float farClipPlane { get { return _farClipPlane; } set { _farClipPlane = value; } }
        public float fieldOfView { get { return _fieldOfView; } set { _fieldOfView = value; } }
        public float aspectRatio { get { return _aspectRatio; } set { _aspectRatio = value; } }
        public bool orthographic { get { return _orthographic; } set { _orthographic = value; } }
        public float orthographicSize { get { return _orthographicSize; } set { _orthographicSize = value; } }
        /// <summary>The shared material (a projector makes no copy of its own).</summary>
        public Material material { get { return _material; } set { _material = value; } }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public sealed class Font : Object
    {
        Material _material;

        public Font() { }

        public Font(string name)
        {
            this.name = name;
        }

        /// <summary>The font's texture material, a blank one unless set.</summary>
        public Material material
        {
            get
            {
                if (_material == null)
                    _material = new Material((Shader)null) { name = "Font Material" };
                return _material;
            }
            set { _material = value; }
        }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        string _text = "";
        Font _font;
        int _fontSize;
        TextAnchor _anchor = TextAnchor.UpperLeft;
        Color _color = new Color(1f, 1f, 1f, 1f);

        public string text { get { return _text; } set { _text = value; } }
        public Font font { get { return _font; } set { _font = value; } }
        public int fontSize { get { return _fontSize; } set { _fontSize = value; } }
        public TextAnchor anchor { get { return _anchor; } set { _anchor = value; } }
        public Color color { get { return _color; } set { _color = value; } }
    }
}
