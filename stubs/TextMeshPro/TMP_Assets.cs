// Stand-in for TextMesh Pro (namespace TMPro), an outside Unity package that is not here: font asset, colour
// gradient preset and the shader property ids of its text shaders. Holders of their values; no glyph data.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        /// <summary>The font's default material.</summary>
        public Material material;
    }

    /// <summary>Four corner colours that a text can use in place of its vertex colour.</summary>
    public class TMP_ColorGradient : ScriptableObject
    {
        public Color topLeft = Color.white;
        public Color topRight = Color.white;
        public Color bottomLeft = Color.white;
        public Color bottomRight = Color.white;
    }

    /// <summary>Ids of the text shaders' glow properties, for Material.SetFloat/SetColor.</summary>
    public static class ShaderUtilities
    {
        public static readonly int ID_GlowColor = Shader.PropertyToID("_GlowColor");
        public static readonly int ID_GlowOffset = Shader.PropertyToID("_GlowOffset");
        public static readonly int ID_GlowOuter = Shader.PropertyToID("_GlowOuter");
        public static readonly int ID_GlowPower = Shader.PropertyToID("_GlowPower");
    }
}
