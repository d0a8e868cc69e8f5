// Stand-in for UnityEngine.Time: the clock of the stand-in player loop, stepped by the host.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Scaled seconds of this frame (the fixed step inside FixedUpdate).</summary>
        public static float deltaTime
        {
            get { return Engine.s_inFixedStep ? Engine.s_fixedDeltaTime : Engine.s_deltaTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return Engine.FrameTime; }
        }

        public static float time
        {
            get { return (float)(Engine.s_inFixedStep ? Engine.s_fixedTime : Engine.s_time); }
        }

        public static float timeScale
        {
            get { return Engine.s_timeScale; }
            set { Engine.s_timeScale = value; }
        }

        public static float fixedDeltaTime
        {
            get { return Engine.s_fixedDeltaTime; }
            set { Engine.s_fixedDeltaTime = value; }
        }

        public static int frameCount
        {
            get { return Engine.s_frameCount; }
        }
    }
}
