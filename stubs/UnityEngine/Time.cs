// Stands in for UnityEngine.Time: game time advanced by the GameLoop, Time.fixedDeltaTime of real time a frame,
// scaled by timeScale; in FixedUpdate deltaTime is the fixed step.
namespace UnityEngine
{
    public static class Time
    {
        internal static double timeDouble;
        internal static double unscaledTimeDouble;
        private static double _levelLoadTime;

        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        public static float deltaTime
        {
            get { return GameLoop.phase == GameLoop.Phase.Fixed ? fixedDeltaTime : fixedDeltaTime * timeScale; }
        }

        public static float unscaledDeltaTime
        {
            get { return fixedDeltaTime; }
        }

        public static float time
        {
            get { return (float)timeDouble; }
        }

        public static float unscaledTime
        {
            get { return (float)unscaledTimeDouble; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)unscaledTimeDouble; }
        }

        public static float timeSinceLevelLoad
        {
            get { return (float)(timeDouble - _levelLoadTime); }
        }

        internal static void BeginFrame()
        {
            frameCount++;
            timeDouble += deltaTime;
            unscaledTimeDouble += fixedDeltaTime;
        }

        internal static void LevelLoaded()
        {
            _levelLoadTime = timeDouble;
        }

        internal static void Reset()
        {
            timeDouble = 0;
            unscaledTimeDouble = 0;
            _levelLoadTime = 0;
            frameCount = 0;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }
}
