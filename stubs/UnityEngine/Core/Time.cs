// Stand-in for UnityEngine.Time (engine core): advanced by EngineLoop.Step; inside a physics step deltaTime is the fixed step.
namespace UnityEngine
{
    public static class Time
    {
        static float timeScaleValue = 1f;

        public static float time { get; private set; }
        static float frameDeltaTime;
        static float fixedAccumulator;
        static bool inFixedStep;

        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDeltaTime; } }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Advances only with each stepped frame, whereas Unity's reads the real clock, even
        /// mid-frame.
        /// </summary>
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }

        static float levelLoadTime;

        public static float timeScale
        {
            get { return timeScaleValue; }
            set { timeScaleValue = value < 0f ? 0f : value; }
        }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            frameDeltaTime = dt * timeScaleValue;
            time += frameDeltaTime;
            // No maximumDeltaTime cap: a long frame queues every fixed step that fits, whereas
            // Unity limits them.
            fixedAccumulator += frameDeltaTime;
        }

        // True while another physics step of fixedDeltaTime fits into the game time passed; then
        // deltaTime answers the fixed step, as in FixedUpdate.
        internal static bool NextFixedStep()
        {
            inFixedStep = fixedAccumulator >= fixedDeltaTime;
            if (inFixedStep)
                fixedAccumulator -= fixedDeltaTime;
            return inFixedStep;
        }

        internal static void LevelLoaded()
        {
            levelLoadTime = time;
        }

        internal static void ResetTime()
        {
            time = 0f;
            frameDeltaTime = 0f;
            fixedAccumulator = 0f;
            inFixedStep = false;
            unscaledTime = 0f;
            unscaledDeltaTime = 0f;
            frameCount = 0;
            levelLoadTime = 0f;
            timeScaleValue = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
