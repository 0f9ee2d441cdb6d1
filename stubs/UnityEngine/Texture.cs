// Stand-in for the Unity engine: Texture, Texture2D (real pixels, readable), RenderTexture (a size and format;
// nothing is rendered into it) and Sprite (a rectangle of a texture).
using System;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAFloat = 20 }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11 }

    public class Texture : Object
    {
        internal int _width;
        internal int _height;
        FilterMode _filterMode = FilterMode.Bilinear;
        TextureWrapMode _wrapMode = TextureWrapMode.Repeat;

        public virtual int width { get { return _width; } }
        public virtual int height { get { return _height; } }
        public FilterMode filterMode { get { return _filterMode; } set { _filterMode = value; } }
        public TextureWrapMode wrapMode { get { return _wrapMode; } set { _wrapMode = value; } }
    }

    /// <summary>Pixels are kept row by row from the bottom; a new texture is transparent black.</summary>
    public class Texture2D : Texture
    {
        TextureFormat _format;
        Color[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The mipChain argument is ignored. This stub keeps only one level of pixels, while Unity
        /// allocates the extra mip levels when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            _width = width;
            _height = height;
            _format = textureFormat;
            _pixels = new Color[width * height];
        }

        public TextureFormat format { get { return _format; } }

        int Wrap(int v, int size)
        {
            if (wrapMode == TextureWrapMode.Repeat)
                return ((v % size) + size) % size;
            return v < 0 ? 0 : (v >= size ? size - 1 : v);
        }

        public Color GetPixel(int x, int y)
        {
            if (_width == 0 || _height == 0)
                return new Color(0f, 0f, 0f, 0f);
            return _pixels[Wrap(y, _height) * _width + Wrap(x, _width)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < _width && y < _height)
                _pixels[y * _width + x] = color;
        }

        public Color[] GetPixels() { return (Color[])_pixels.Clone(); }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != _pixels.Length)
                throw new UnityException("SetPixels: the array holds " + colors.Length + " colors, the texture " + _pixels.Length + " pixels");
            _pixels = (Color[])colors.Clone();
        }

        /// <summary>Uploads to the graphics card in Unity; the pixels are already where they are read.</summary>
        public void Apply() { }

        public void Apply(bool updateMipmaps) { }

        /// <summary>Fills the pixels from bytes laid out as the texture's format holds them.</summary>
        public void LoadRawTextureData(byte[] data)
        {
            int size;
            switch (_format)
            {
                case TextureFormat.Alpha8: size = 1; break;
                case TextureFormat.RGB24: size = 3; break;
                case TextureFormat.RGBAFloat: size = 16; break;
                default: size = 4; break;
            }
            if (data.Length < _pixels.Length * size)
                throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < _pixels.Length; i++)
            {
                int o = i * size;
                switch (_format)
                {
                    case TextureFormat.Alpha8:
                        _pixels[i] = new Color(1f, 1f, 1f, data[o] / 255f);
                        break;
                    case TextureFormat.RGB24:
                        _pixels[i] = new Color(data[o] / 255f, data[o + 1] / 255f, data[o + 2] / 255f, 1f);
                        break;
                    case TextureFormat.ARGB32:
                        _pixels[i] = new Color(data[o + 1] / 255f, data[o + 2] / 255f, data[o + 3] / 255f, data[o] / 255f);
                        break;
                    case TextureFormat.RGBAFloat:
                        _pixels[i] = new Color(BitConverter.ToSingle(data, o), BitConverter.ToSingle(data, o + 4), BitConverter.ToSingle(data, o + 8), BitConverter.ToSingle(data, o + 12));
                        break;
                    default:
                        _pixels[i] = new Color(data[o] / 255f, data[o + 1] / 255f, data[o + 2] / 255f, data[o + 3] / 255f);
                        break;
                }
            }
        }
    }

    public class RenderTexture : Texture
    {
        int _depth;
        RenderTextureFormat _format;
        int _antiAliasing = 1;
        bool _created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            _width = width;
            _height = height;
            _depth = depth;
            _format = format;
        }

        public int depth { get { return _depth; } set { _depth = value; } }
        public RenderTextureFormat format { get { return _format; } set { _format = value; } }
        public int antiAliasing { get { return _antiAliasing; } set { _antiAliasing = value; } }

        /// <summary>
        /// This only marks the texture as created and always returns true. Unity's Create allocates
        /// the hardware texture on the graphics card.
        /// </summary>
        public bool Create()
        {
            _created = true;
            return true;
        }

        public bool IsCreated() { return _created; }
        public void Release() { _created = false; }
    }

    public sealed class Sprite : Object
    {
        Texture2D _texture;
        Rect _rect;
        Vector2 _pivot;
        float _pixelsPerUnit = 100f;

        Sprite() { }

        public Texture2D texture { get { return _texture; } }
        public Rect rect { get { return _rect; } }
        public Rect textureRect { get { return _rect; } }
        /// <summary>In pixels from the rectangle's bottom left corner.</summary>
        public Vector2 pivot { get { return _pivot; } }
        public float pixelsPerUnit { get { return _pixelsPerUnit; } }
        /// <summary>
        /// This is always Vector4.zero here. In Unity, border gives the sprite's border as set for
        /// that sprite.
        /// </summary>
        public Vector4 border { get { return Vector4.zero; } }

        /// <summary>pivot is given relative to the rectangle (0..1), as in Unity.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            Sprite sprite = new Sprite();
            sprite._texture = texture;
            sprite._rect = rect;
            sprite._pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite._pixelsPerUnit = pixelsPerUnit;
            sprite.name = texture != null ? texture.name : "";
            return sprite;
        }
    }
}
