// Stand-in for the Unity engine's Time: a real clock sampled once a frame.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static float frameStart, lastFrameStart, levelStart;

        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime => (float)clock.Elapsed.TotalSeconds;
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// No smoothing here: this is the last deltaTime, where Unity averages over recent frames.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => time;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
        public static double realtimeSinceStartupAsDouble => clock.Elapsed.TotalSeconds;
        public static double timeAsDouble => time;
        public static float timeSinceLevelLoad => time - levelStart;

        internal static void BeginFrame()
        {
            lastFrameStart = frameStart;
            frameStart = realtimeSinceStartup;
            unscaledDeltaTime = frameCount == 0 ? 0f : frameStart - lastFrameStart;
            deltaTime = System.Math.Min(unscaledDeltaTime, maximumDeltaTime) * timeScale;
            time += deltaTime;
            frameCount++;
        }

        internal static void LevelLoaded() => levelStart = time;
    }
}
