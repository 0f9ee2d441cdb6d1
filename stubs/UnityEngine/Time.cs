// Stand-in for the Unity engine: Time. Each frame advances a fixed 1/30 s (scaled by timeScale); the fixed step
// runs as often as scaled time allows; realtimeSinceStartup follows the frames.
namespace UnityEngine
{
    public class Time
    {
        internal const double FrameSeconds = 1.0 / 30.0;
        static double now, unscaledNow, fixedNow, levelLoad;
        static float scale = 1f, delta, unscaledDelta;
        static bool inFixedStep;

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        public static float fixedDeltaTime { get; set; }
        /// <summary>
        /// This is stored but never read. In this stub, deltaTime is always the frame step times
        /// timeScale and is never capped by this value, while Unity limits deltaTime to
        /// maximumDeltaTime.
        /// </summary>
        public static float maximumDeltaTime { get; set; }
        public static int frameCount { get; private set; }

        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : delta; } }
        public static float unscaledDeltaTime { get { return inFixedStep ? fixedDeltaTime : unscaledDelta; } }
        public static float smoothDeltaTime { get { return delta; } }
        public static float time { get { return (float)timeValue; } }
        public static float unscaledTime { get { return (float)unscaledNow; } }
        public static float realtimeSinceStartup { get { return (float)unscaledNow; } }
        public static float fixedTime { get { return (float)fixedNow; } }
        public static float timeSinceLevelLoad { get { return (float)(now - levelLoad); } }
        public static bool inFixedTimeStep { get { return inFixedStep; } }

        internal static double timeValue { get { return inFixedStep ? fixedNow : now; } }

        static Time() { Reset(); }

        internal static void Reset()
        {
            now = unscaledNow = fixedNow = levelLoad = 0.0;
            scale = 1f;
            delta = unscaledDelta = (float)FrameSeconds;
            fixedDeltaTime = 0.02f;
            maximumDeltaTime = 1f / 3f;
            frameCount = 0;
            inFixedStep = false;
        }

        internal static void BeginFrame()
        {
            frameCount++;
            unscaledDelta = (float)FrameSeconds;
            delta = (float)(FrameSeconds * scale);
            now += FrameSeconds * scale;
            unscaledNow += FrameSeconds;
        }

        internal static bool BeginFixedStep()
        {
            if (fixedDeltaTime <= 0f || fixedNow + fixedDeltaTime > now + 1e-6) return false;
            fixedNow += fixedDeltaTime;
            inFixedStep = true;
            return true;
        }

        internal static void EndFixedStep() { inFixedStep = false; }

        internal static void LevelLoaded() { levelLoad = now; }
    }
}
