// Stand-in for Unity's Post Processing Stack v1 (UnityEngine.PostProcessing): a profile holds effect models;
// each keeps whether it is on and its settings. Nothing is drawn.
namespace UnityEngine.PostProcessing
{
    public abstract class PostProcessingModel
    {
        bool _enabled;

        public bool enabled { get { return _enabled; } set { _enabled = value; } }

        public abstract void Reset();
    }

    public class AntialiasingModel : PostProcessingModel
    {
        public enum Method { Fxaa, Taa }

        public struct Settings
        {
            public Method method;

            public static Settings defaultSettings { get { return new Settings { method = Method.Fxaa }; } }
        }

        Settings _settings = Settings.defaultSettings;

        public Settings settings { get { return _settings; } set { _settings = value; } }

        public override void Reset() { _settings = Settings.defaultSettings; }
    }

    public class BloomModel : PostProcessingModel
    {
        public struct BloomSettings
        {
            public float intensity;
            public float threshold;
            public float softKnee;
            public float radius;
            public bool antiFlicker;
        }

        public struct Settings
        {
            public BloomSettings bloom;

            public static Settings defaultSettings
            {
                get { return new Settings { bloom = new BloomSettings { intensity = 0.5f, threshold = 1.1f, softKnee = 0.5f, radius = 4f } }; }
            }
        }

        Settings _settings = Settings.defaultSettings;

        public Settings settings { get { return _settings; } set { _settings = value; } }

        public override void Reset() { _settings = Settings.defaultSettings; }
    }

    public class VignetteModel : PostProcessingModel
    {
        public struct Settings
        {
            public Color color;
            public Vector2 center;
            public float intensity;
            public float smoothness;
            public float roundness;

            public static Settings defaultSettings
            {
                get { return new Settings { color = new Color(0f, 0f, 0f, 1f), center = new Vector2(0.5f, 0.5f), intensity = 0.45f, smoothness = 0.2f, roundness = 1f }; }
            }
        }

        Settings _settings = Settings.defaultSettings;

        public Settings settings { get { return _settings; } set { _settings = value; } }

        public override void Reset() { _settings = Settings.defaultSettings; }
    }

    public class PostProcessingProfile : ScriptableObject
    {
        public AntialiasingModel antialiasing = new AntialiasingModel();
        public BloomModel bloom = new BloomModel();
        public VignetteModel vignette = new VignetteModel();
    }

    /// <summary>
    /// This stub only holds the profile; Unity's PostProcessingBehaviour applies the profile's
    /// enabled effects to its camera's rendered image, but here the image is left unchanged.
    /// </summary>
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }
}
