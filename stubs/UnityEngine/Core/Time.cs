// Stands in for UnityEngine.Time: a fixed-step clock advanced by Engine.Step; realtimeSinceStartup is the wall clock,
// which the game compares with the device clock.
namespace UnityEngine
{
    public static class Time
    {
        static float s_time, s_unscaled, s_delta, s_unscaledDelta, s_timeScale = 1f, s_fixedTime;
        internal static float levelLoadTime;
        internal static bool inFixedTimeStep;
        public static int frameCount { get; private set; }
        public static float time => inFixedTimeStep ? s_fixedTime : s_time;
        public static float deltaTime => inFixedTimeStep ? fixedDeltaTime : s_delta;
        public static float unscaledTime => s_unscaled;
        public static float unscaledDeltaTime => s_unscaledDelta;
        static readonly System.Diagnostics.Stopwatch s_real = System.Diagnostics.Stopwatch.StartNew();
        public static float realtimeSinceStartup => (float)s_real.Elapsed.TotalSeconds;
        public static float timeSinceLevelLoad => s_time - levelLoadTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => s_fixedTime;
        public static float timeScale
        {
            get => s_timeScale;
            // Only negative values are refused here, so values above 100 are stored, whereas
            // Unity, as its message says, refuses those too.
            set { if (value < 0f) { Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); return; } s_timeScale = value; }
        }

        internal static void Reset()
        {
            s_time = s_unscaled = s_delta = s_unscaledDelta = s_fixedTime = levelLoadTime = 0f;
            s_timeScale = 1f; fixedDeltaTime = 0.02f; frameCount = 0; inFixedTimeStep = false;
            s_real.Restart();
        }
        internal static void BeginFrame(float dt)
        {
            frameCount++;
            s_unscaledDelta = dt;
            s_unscaled += dt;
            // dt is used as given with no cap, whereas Unity's deltaTime never exceeds
            // Time.maximumDeltaTime.
            s_delta = dt * s_timeScale;
            s_time += s_delta;
        }
        internal static void AdvanceFixed() => s_fixedTime += fixedDeltaTime;
    }
}
