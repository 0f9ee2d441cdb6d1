// Stand-in for the Highlighting System (namespace HighlightingSystem), an outside Unity asset that is not here.
// The highlighter keeps its mode (constant, flashing), colours, times and the renderers it would outline;
// nothing is drawn. The constant highlight's intensity moves to its target over the transition time.
using System.Collections.Generic;
using UnityEngine;

namespace HighlightingSystem
{
    public class Highlighter : MonoBehaviour
    {
        const float DefaultTransition = 0.25f;
        const float DefaultFlashingFrequency = 2f;

        public bool seeThrough;
        public bool occluder;

        public bool constantly { get; private set; }
        public Color constantColor { get; private set; } = Color.yellow;
        public float transitionTime { get; private set; } = DefaultTransition;
        /// <summary>0 (off) to 1 (fully on): the constant highlight's current strength.</summary>
        public float constantIntensity { get; private set; }

        public bool flashing { get; private set; }
        public Color flashingColorMin { get; private set; } = new Color(0f, 1f, 1f, 0f);
        public Color flashingColorMax { get; private set; } = new Color(0f, 1f, 1f, 1f);
        public float flashingFrequency { get; private set; } = DefaultFlashingFrequency;

        /// <summary>The renderers of this object and its children that the highlight covers.</summary>
        public List<Renderer> renderers { get; private set; } = new List<Renderer>();

        void Awake()
        {
            ReinitMaterials();
        }

        void Update()
        {
            float target = constantly ? 1f : 0f;
            if (transitionTime <= 0f)
                constantIntensity = target;
            else
                constantIntensity = Mathf.MoveTowards(constantIntensity, target, Time.unscaledDeltaTime / transitionTime);
        }

        public void ConstantOn(Color color, float time = DefaultTransition)
        {
            constantColor = color;
            transitionTime = time;
            constantly = true;
        }

        public void ConstantOff(float time = DefaultTransition)
        {
            transitionTime = time;
            constantly = false;
        }

        public void ConstantOffImmediate()
        {
            constantly = false;
            constantIntensity = 0f;
        }

        public void FlashingOn(Color color1, Color color2)
        {
            FlashingOn(color1, color2, flashingFrequency);
        }

        public void FlashingOn(Color color1, Color color2, float freq)
        {
            flashingColorMin = color1;
            flashingColorMax = color2;
            flashingFrequency = freq;
            flashing = true;
        }

        public void FlashingOff()
        {
            flashing = false;
        }

        /// <summary>Collects the renderers again (after the object's renderers or materials changed).</summary>
        public void ReinitMaterials()
        {
            renderers.Clear();
            renderers.AddRange(GetComponentsInChildren<Renderer>(true));
        }
    }
}
