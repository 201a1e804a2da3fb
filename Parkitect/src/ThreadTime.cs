using System.Threading;
using UnityEngine;

/// <summary>
/// Time.time and Time.frameCount for code that also runs on worker threads (people, pathfinding), where the engine's
/// clock must not be asked. The main thread hands the frame's values over with update() once a frame; from then on
/// the other threads read those, while the main thread reads the clock itself. Before the first update() every
/// caller reads the clock.
/// </summary>
public static class ThreadTime
{
    private static Thread mainThread;

    private static float frameTime;

    private static int frameFrameCount;

    public static float time
    {
        get
        {
            if (isMainThread())
            {
                return Time.time;
            }
            // Volatile makes the values written by update visible to worker threads.
            return Volatile.Read(ref frameTime);
        }
    }

    public static int frameCount
    {
        get
        {
            if (isMainThread())
            {
                return Time.frameCount;
            }
            return Volatile.Read(ref frameFrameCount);
        }
    }

    /// <summary>
    /// Called on the main thread once a frame, before the worker threads are given the frame's work.
    /// </summary>
    public static void update()
    {
        // Whichever thread calls update counts as the main thread from then on.
        mainThread = Thread.CurrentThread;
        Volatile.Write(ref frameTime, Time.time);
        Volatile.Write(ref frameFrameCount, Time.frameCount);
    }

    private static bool isMainThread()
    {
        Thread thread = mainThread;
        // A null mainThread means update hasn't run yet, so every thread reads the clock.
        return thread == null || thread == Thread.CurrentThread;
    }
}
