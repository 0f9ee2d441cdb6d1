// Stand-in for the Unity engine's math types: Gradient with its colour and alpha keys (real evaluation:
// linear blend between keys, clamped outside them).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_ColorKeys;
        GradientAlphaKey[] m_AlphaKeys;

        // White and opaque from 0 to 1, as a new gradient is in the engine.
        public Gradient()
        {
            SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
        }

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            set
            {
                m_ColorKeys = (GradientColorKey[])value.Clone();
                Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
            set
            {
                m_AlphaKeys = (GradientAlphaKey[])value.Clone();
                Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        /// <summary>
        /// Evaluate always blends linearly between the two keys around the time. This stub has no
        /// mode, unlike Unity's Gradient, whose Fixed mode steps from one key colour to the next
        /// without blending.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color c = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                if (time <= m_ColorKeys[0].time)
                    c = m_ColorKeys[0].color;
                else if (time >= m_ColorKeys[n - 1].time)
                    c = m_ColorKeys[n - 1].color;
                else
                {
                    int i = 1;
                    while (m_ColorKeys[i].time < time)
                        i++;
                    GradientColorKey k0 = m_ColorKeys[i - 1];
                    GradientColorKey k1 = m_ColorKeys[i];
                    c = Color.Lerp(k0.color, k1.color, Mathf.InverseLerp(k0.time, k1.time, time));
                }
            }
            float a = 1f;
            n = m_AlphaKeys.Length;
            if (n > 0)
            {
                if (time <= m_AlphaKeys[0].time)
                    a = m_AlphaKeys[0].alpha;
                else if (time >= m_AlphaKeys[n - 1].time)
                    a = m_AlphaKeys[n - 1].alpha;
                else
                {
                    int i = 1;
                    while (m_AlphaKeys[i].time < time)
                        i++;
                    GradientAlphaKey k0 = m_AlphaKeys[i - 1];
                    GradientAlphaKey k1 = m_AlphaKeys[i];
                    a = Mathf.Lerp(k0.alpha, k1.alpha, Mathf.InverseLerp(k0.time, k1.time, time));
                }
            }
            c.a = a;
            return c;
        }
    }
}
