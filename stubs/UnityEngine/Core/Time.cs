// Part of the stand-in for the Unity engine: Time, driven by the fixed-step player loop (PlayerLoopHost), never the wall clock.
using System;

namespace UnityEngine
{
    public class Time
    {
        internal static double s_Time, s_UnscaledTime, s_FixedTime;
        internal static float s_DeltaTime, s_UnscaledDeltaTime, s_SmoothDeltaTime;
        internal static int s_FrameCount;
        internal static bool s_InFixedStep;

        private static float s_TimeScale = 1f;
        private static float s_FixedDeltaTime = 0.02f;
        private static float s_MaximumDeltaTime = 1f / 3f;
        private static int s_CaptureFramerate;

        // during FixedUpdate, time and deltaTime answer the fixed step's values, as in Unity
        public static float time
        {
            get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); }
        }

        public static float deltaTime
        {
            get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; }
        }

        public static float unscaledTime
        {
            get { return (float)s_UnscaledTime; }
        }

        public static float unscaledDeltaTime
        {
            get { return s_UnscaledDeltaTime; }
        }

        public static float realtimeSinceStartup
        {
            // This is the sum of the unscaled frame times, so it stays the same within a frame.
            // Unity reads the real clock, which keeps moving while a frame runs.
            get { return (float)s_UnscaledTime; }
        }

        public static float fixedTime
        {
            get { return (float)s_FixedTime; }
        }

        public static float smoothDeltaTime
        {
            get { return s_SmoothDeltaTime; }
        }

        public static int frameCount
        {
            get { return s_FrameCount; }
        }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set
            {
                // Only negative values are refused here, and then with an error; Unity refuses
                // values above 100 as well, as the message says.
                if (value < 0f)
                {
                    Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100.");
                    return;
                }
                s_TimeScale = value;
            }
        }

        public static float maximumDeltaTime
        {
            get { return s_MaximumDeltaTime; }
            set { s_MaximumDeltaTime = Math.Max(value, s_FixedDeltaTime); }
        }

        // when above 0, every frame lasts 1/captureFramerate seconds
        public static int captureFramerate
        {
            get { return s_CaptureFramerate; }
            set { s_CaptureFramerate = Math.Max(0, value); }
        }

        // the start of a frame: the clocks move on by one frame
        internal static void BeginFrame(float frameDuration)
        {
            float real = s_CaptureFramerate > 0 ? 1f / s_CaptureFramerate : frameDuration;
            s_FrameCount++;
            s_UnscaledDeltaTime = real;
            s_UnscaledTime += real;
            s_DeltaTime = Math.Min(real, s_MaximumDeltaTime) * s_TimeScale;
            s_Time += s_DeltaTime;
            s_SmoothDeltaTime = s_FrameCount == 1 ? s_DeltaTime : s_SmoothDeltaTime + (s_DeltaTime - s_SmoothDeltaTime) * 0.2f;
        }

        // whether one more fixed step fits into the game time reached
        internal static bool NextFixedStep()
        {
            if (s_FixedTime + s_FixedDeltaTime > s_Time + 1e-9)
            {
                return false;
            }
            s_FixedTime += s_FixedDeltaTime;
            return true;
        }

        internal static void Reset()
        {
            s_Time = s_UnscaledTime = s_FixedTime = 0;
            s_DeltaTime = s_UnscaledDeltaTime = s_SmoothDeltaTime = 0f;
            s_FrameCount = 0;
            s_InFixedStep = false;
            s_TimeScale = 1f;
            s_FixedDeltaTime = 0.02f;
            s_MaximumDeltaTime = 1f / 3f;
            s_CaptureFramerate = 0;
        }
    }
}
