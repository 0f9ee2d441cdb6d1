using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// This class is used to create and keep track of semi-random colours -
/// that is, colours that stand out nicely from ones within the pool.
/// </summary>
public class ColorPool : ISaveLoad
{
    /// <summary>
    /// These are min/max ranges for the random parts of a new colour. The defaults of (1, 1) give
    /// full saturation, full value and opaque colours.
    /// </summary>
    public Vector2 saturationMinMax = new Vector2(1.0f, 1.0f);
    public Vector2 valueMinMax = new Vector2(1.0f, 1.0f);
    public Vector2 alphaMinMax = new Vector2(1.0f, 1.0f);

    /// <summary>
    /// Order matters because Take hands out the first free entry.
    /// </summary>
    private List<ColorNode> colors;

    private struct ColorNode
    {
        public bool inUse;
        public Color color;

        public ColorNode(Color color, bool inUse)
        {
            this.inUse = inUse;
            this.color = color;
        }
    }

    public ColorPool()
    {
        colors = new List<ColorNode>();
    }

    public ColorPool(IEnumerable<Color> colors)
    {
        this.colors = colors.Select(color => new ColorNode(color, false)).Distinct().ToList();
    }

    /// <summary>
    /// A free colour is reused before any new one is made. A new hue is computed from all existing
    /// entries before the new one is added.
    /// </summary>
    public Color Take()
    {
        ColorNode color;
        for (int i = 0; i < colors.Count; i++)
        {
            color = colors[i];
            if (!color.inUse)
            {
                colors[i] = new ColorNode(color.color, true);
                return color.color;
            }
        }

        var randomColor = CreateSemiRandomColor();
        var newColor = new ColorNode(randomColor, true);
        colors.Add(newColor);
        return randomColor;
    }

    /// <summary>
    /// Matches by exact Color equality, and a colour not in the pool is ignored. Returned colours
    /// stay in the list, so they still shape later hues.
    /// </summary>
    public void Return(Color color)
    {
        for (int i = 0; i < colors.Count; i++)
        {
            if (colors[i].color == color)
            {
                colors[i] = new ColorNode(color, false);
                return;
            }
        }
    }

    /// <summary>
    /// For example, hues 0.1 and 0.4 give gaps of 0.3 and 0.7 (wrapping from 0.4). The new hue is
    /// 0.4 + 0.35 = 0.75.
    /// </summary>
    private Color CreateSemiRandomColor()
    {
        // We really want HSV to work with this so convert to that.
        // Find the biggest gap between hues that we have
        // and create a new colour in the middle of that gap.
        float foundHueValueMin = 0.0f;
        float foundHueValueMax = 0.0f;

        // An empty pool spans the whole circle from 0, so the first new hue is 0.5.
        if (colors.Count == 0)
        {
            foundHueValueMax = 1.0f;
        }
        else if (colors.Count == 1)
        {
            // With one colour, the new hue lands opposite it. For example, 0.8 + 0.5 = 1.3, which
            // wraps to 0.3.
            float hue, sat, value;
            Color.RGBToHSV(colors[0].color, out hue, out sat, out value);
            foundHueValueMin = hue;

            foundHueValueMax = 1.0f;
        }
        else
        {
            float[] hues = colors.Select(x =>
            {
                float hue, sat, value;
                Color.RGBToHSV(x.color, out hue, out sat, out value);
                return hue;
            })
              .OrderBy(x => x)
              .ToArray();

            // We initialise this to the wraparound gap;
            // if this is actually the biggest one we leave it like that.
            foundHueValueMin = hues[hues.Length - 1];
            // From here on, foundHueValueMax holds a gap length, not a hue.
            foundHueValueMax = (1.0f - foundHueValueMin) + hues[0];

            for (int i = 1; i < hues.Length; i++)
            {
                float hueGap = hues[i] - hues[i - 1];
                // Strict comparison keeps the earlier gap on a tie.
                if (foundHueValueMax < hueGap)
                {
                    foundHueValueMin = hues[i - 1];
                    foundHueValueMax = hueGap;
                }
            }
        }

        float newHue = foundHueValueMin + (foundHueValueMax / 2.0f);
        // Wrap around into 0-1 range (s - math.floor(s)).
        newHue = newHue - Mathf.Floor(newHue);

        // Equal hue bounds pin the hue, so only saturation, value and alpha are random.
        return UnityEngine.Random.ColorHSV(newHue, newHue, saturationMinMax.x, saturationMinMax.y, valueMinMax.x, valueMinMax.y, alphaMinMax.x, alphaMinMax.y);
    }

    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Custom("colors", colors);
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        // The whole list, in-use flags included, is replaced by whatever the context returns under
        // the same key.
        colors = (List<ColorNode>)ctx.Custom("colors", colors);
    }
}
