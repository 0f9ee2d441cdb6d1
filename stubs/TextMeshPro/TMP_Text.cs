// Stand-in for TextMesh Pro (namespace TMPro), an outside Unity package that is not here: the text components.
// They keep their text and style values; nothing is drawn. Sizes are estimated from the text and the font size.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight
    }

    /// <summary>Base of the TextMesh Pro text components: text, font size, materials, gradient and alignment.</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        // Average glyph width and line height as fractions of the font size, for the size estimates.
        const float GlyphWidth = 0.55f;
        const float LineHeight = 1.2f;

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Material m_sharedMaterial;
        [SerializeField] protected TMP_ColorGradient m_fontColorGradientPreset;
        [SerializeField] protected bool m_enableVertexGradient;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        Material m_instanceMaterial;
        // The default font's material, for texts given no font or material.
        static Material s_defaultMaterial;
        float m_preferredWidth;
        float m_preferredHeight;

        public string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        /// <summary>The alpha of the vertex colour.</summary>
        public float alpha
        {
            get { return color.a; }
            set { Color c = color; c.a = value; color = c; }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { m_fontAsset = value; m_instanceMaterial = null; }
        }

        /// <summary>The material shared with every text using it: the one set, else the font's, else the default font's.</summary>
        public Material fontSharedMaterial
        {
            get
            {
                if (m_sharedMaterial != null)
                    return m_sharedMaterial;
                if (m_fontAsset != null && m_fontAsset.material != null)
                    return m_fontAsset.material;
                if (s_defaultMaterial == null)
                    s_defaultMaterial = new Material(Shader.Find("TextMeshPro/Distance Field"));
                return s_defaultMaterial;
            }
            set { m_sharedMaterial = value; m_instanceMaterial = null; }
        }

        /// <summary>This text's own material: a copy of the shared one made on first read, or the one set.</summary>
        public Material fontMaterial
        {
            get
            {
                if (m_instanceMaterial == null)
                    m_instanceMaterial = new Material(fontSharedMaterial);
                return m_instanceMaterial;
            }
            set { m_instanceMaterial = value; }
        }

        public TMP_ColorGradient colorGradientPreset
        {
            get { return m_fontColorGradientPreset; }
            set { m_fontColorGradientPreset = value; }
        }

        public bool enableVertexGradient
        {
            get { return m_enableVertexGradient; }
            set { m_enableVertexGradient = value; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }

        public float preferredWidth
        {
            get { CalculateLayoutInputHorizontal(); return m_preferredWidth; }
        }

        public float preferredHeight
        {
            get { CalculateLayoutInputVertical(); return m_preferredHeight; }
        }

        /// <summary>Measures the width the text needs: its longest line without rich-text tags.</summary>
        public virtual void CalculateLayoutInputHorizontal()
        {
            int longest = 0;
            foreach (string line in Lines())
                longest = Math.Max(longest, line.Length);
            m_preferredWidth = longest * m_fontSize * GlyphWidth;
        }

        /// <summary>Measures the height the text needs: its lines, wrapped at the rect's width when it has one.</summary>
        public virtual void CalculateLayoutInputVertical()
        {
            float width = rectTransform != null ? rectTransform.rect.width : 0f;
            float perLine = Math.Max(1, (int)(width / (m_fontSize * GlyphWidth)));
            int count = 0;
            foreach (string line in Lines())
                count += width > 0f ? Math.Max(1, (int)Math.Ceiling(line.Length / perLine)) : 1;
            m_preferredHeight = count * m_fontSize * LineHeight;
        }

        string[] Lines()
        {
            var plain = new System.Text.StringBuilder(m_text.Length);
            bool inTag = false;
            foreach (char c in m_text)
            {
                if (c == '<') inTag = true;
                else if (c == '>' && inTag) inTag = false;
                else if (!inTag) plain.Append(c);
            }
            return plain.ToString().Split('\n');
        }
    }

    /// <summary>TextMesh Pro text on a uGUI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>TextMesh Pro text placed in the 3D world.</summary>
    public class TextMeshPro : TMP_Text
    {
    }
}
