// Stand-in for the Unity engine: Material and Shader. A material keeps the properties set on it (by name or by
// the id Shader.PropertyToID gives, the same store) and its keywords; nothing is drawn. A shader is a name.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        /// <summary>The same id for the same name, for the whole run.</summary>
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                int id;
                if (!ids.TryGetValue(name, out id))
                {
                    id = ids.Count + 1;
                    ids.Add(name, id);
                    names.Add(id, name);
                }
                return id;
            }
        }

        internal static string IDToName(int id)
        {
            lock (ids)
            {
                string name;
                return names.TryGetValue(id, out name) ? name : null;
            }
        }

        /// <summary>A blank placeholder shader of that name (the same object for the same name).</summary>
        public static Shader Find(string name)
        {
            lock (found)
            {
                Shader shader;
                if (!found.TryGetValue(name, out shader) || shader == null)
                {
                    shader = new Shader { name = name };
                    found[name] = shader;
                }
                return shader;
            }
        }
    }

    public class Material : Object
    {
        Shader _shader;
        Dictionary<int, object> _properties = new Dictionary<int, object>();
        List<string> _keywords = new List<string>();
        int _renderQueue = -1;
        // Instantiate copies the fields and so shares the property store: the copy makes its own before it writes.
        int _storeOwner;

        // The renderer or filter that made this copy for itself (see Renderer.material).
        internal Object instanceOwner;

        // For Instantiate.
        Material() { }

        public Material(Shader shader)
        {
            _shader = shader;
            name = shader != null ? shader.name : "";
        }

        /// <summary>A copy of the source's shader, properties, keywords and render queue.</summary>
        public Material(Material source)
        {
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get { return _shader; } set { _shader = value; } }

        /// <summary>-1 (the default) gives the shader's queue, 2000 (geometry) for the placeholder shaders.</summary>
        public int renderQueue { get { return _renderQueue >= 0 ? _renderQueue : 2000; } set { _renderQueue = value; } }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public string[] shaderKeywords { get { return _keywords.ToArray(); } set { _keywords = new List<string>(value ?? new string[0]); } }

        public void CopyPropertiesFromMaterial(Material source)
        {
            _shader = source._shader;
            _properties = new Dictionary<int, object>(source._properties);
            _keywords = new List<string>(source._keywords);
            _renderQueue = source._renderQueue;
            _storeOwner = GetInstanceID();
        }

        Dictionary<int, object> Store()
        {
            if (_storeOwner != GetInstanceID())
            {
                _properties = new Dictionary<int, object>(_properties);
                _storeOwner = GetInstanceID();
            }
            return _properties;
        }

        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        public bool HasProperty(int nameID) { return _properties.ContainsKey(nameID); }

        public void EnableKeyword(string keyword)
        {
            if (!_keywords.Contains(keyword))
                _keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword) { _keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return _keywords.Contains(keyword); }

        T Get<T>(int id, T fallback)
        {
            object v;
            return _properties.TryGetValue(id, out v) && v is T ? (T)v : fallback;
        }

        // Floats and ints share a slot, as in Unity.
        public void SetFloat(int nameID, float value) { Store()[nameID] = value; }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public float GetFloat(int nameID) { return Get(nameID, 0f); }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }

        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }
        public int GetInt(string name) { return (int)GetFloat(name); }

        // Colors and vectors share a slot as well.
        public void SetColor(int nameID, Color value) { Store()[nameID] = new Vector4(value.r, value.g, value.b, value.a); }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }

        /// <summary>Black with zero alpha when never set.</summary>
        public Color GetColor(int nameID)
        {
            Vector4 v = Get(nameID, Vector4.zero);
            return new Color(v.x, v.y, v.z, v.w);
        }

        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }

        public void SetVector(int nameID, Vector4 value) { Store()[nameID] = value; }
        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public Vector4 GetVector(int nameID) { return Get(nameID, Vector4.zero); }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }

        public void SetTexture(int nameID, Texture value) { Store()[nameID] = new TextureSlot(value); }
        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }

        public Texture GetTexture(int nameID)
        {
            TextureSlot slot = Get<TextureSlot>(nameID, null);
            return slot != null ? slot.texture : null;
        }

        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }

        // A texture property set to null still exists (HasProperty is true).
        sealed class TextureSlot
        {
            public readonly Texture texture;
            public TextureSlot(Texture texture) { this.texture = texture; }
        }
    }
}
