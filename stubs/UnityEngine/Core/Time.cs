// Stand-in for UnityEngine.Time: clocks advanced by the stand-in frame loop (UnityStandIn.EngineLoop), not by the wall clock.
namespace UnityEngine
{
    public static class Time
    {
        internal static float frameStep = 1f / 30f;
        internal static double t, ut;
        internal static float dt = 1f / 30f, udt = 1f / 30f, scale = 1f;
        internal static int frames;
        public static float time => (float)t;
        public static float unscaledTime => (float)ut;
        /// <summary>
        /// This reads the same frame-stepped unscaled clock as unscaledTime, unlike Unity, where
        /// realtimeSinceStartup is real elapsed time and moves even within one frame.
        /// </summary>
        public static float realtimeSinceStartup => (float)ut;
        public static float deltaTime => dt;
        public static float unscaledDeltaTime => udt;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get => scale; set => scale = value < 0 ? 0 : value; }
        public static int frameCount => frames;
        internal static void Advance()
        {
            frames++;
            udt = frameStep;
            dt = frameStep * scale;
            ut += frameStep;
            t += (double)frameStep * scale;
        }
        internal static void Reset() { t = ut = 0; frames = 0; scale = 1f; udt = frameStep; dt = frameStep; fixedDeltaTime = 0.02f; }
    }
}
