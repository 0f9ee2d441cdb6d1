using TMPro;
using UnityEngine;

/// <summary>
/// Helpers for TextMesh Pro texts.
/// </summary>
public static class TextMeshProUGUIExtensions
{
    /// <summary>
    /// Switches the text to another material preset of its font (e.g. a coloured outline), shared
    /// with the other texts that use that preset. Setting the preset it already has does nothing.
    /// </summary>
    public static void SetFontMaterial(this TextMeshProUGUI text, Material material)
    {
        if (text == null || material == null || text.fontSharedMaterial == material)
        {
            return;
        }
        text.fontSharedMaterial = material;
    }
}
