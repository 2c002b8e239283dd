// Stand-in for Unity's Time (UnityEngine core module): a fixed 1/60 s frame, scaled by timeScale.
namespace UnityEngine
{
    /// <summary>Frame and physics time, advanced by EngineLoop.</summary>
    public static class Time
    {
        internal const float frameSeconds = 1f / 60f;
        internal static bool inFixedStep;
        static float scaledDelta;

        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = frameSeconds;
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Frames here always last 1/60 s times timeScale, unlike Unity, which measures real frame
        /// time; smoothDeltaTime is unsmoothed and unscaledDeltaTime is fixed.
        /// </summary>
        public static float deltaTime => inFixedStep ? fixedDeltaTime : scaledDelta;
        public static float unscaledDeltaTime => frameSeconds;
        public static float smoothDeltaTime => scaledDelta;
        public static float realtimeSinceStartup => unscaledTime;

        internal static void Advance()
        {
            frameCount++;
            scaledDelta = frameSeconds * timeScale;
            time += scaledDelta;
            unscaledTime += frameSeconds;
        }

        internal static void Reset()
        {
            time = unscaledTime = scaledDelta = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = frameSeconds;
            inFixedStep = false;
        }
    }
}
