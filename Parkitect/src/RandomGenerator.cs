using System;
using System.Threading;

/// <summary>
/// Random numbers with the ranges of UnityEngine.Random, usable from any thread (people decide on worker threads,
/// where UnityEngine.Random must not be used). Each thread draws from a generator of its own.
/// </summary>
public static class RandomGenerator
{
    private static readonly Random seedSource = new Random();

    [ThreadStatic]
    private static Random threadRandom;

    private static Random random
    {
        get
        {
            // System.Random is not thread-safe. Each thread gets its own generator, seeded from
            // the shared source under a lock.
            if (threadRandom == null)
            {
                int seed;
                lock (seedSource)
                {
                    seed = seedSource.Next();
                }
                threadRandom = new Random(seed);
            }
            return threadRandom;
        }
    }

    /// <summary>
    /// A random number between 0 and 1, both included.
    /// </summary>
    public static float value
    {
        // Next with an upper bound of 2^24 + 1 yields 0 to 2^24, so 1 is reachable. 24 bits fit a
        // float's mantissa exactly.
        get { return (float)(random.Next(0, 0x1000000 + 1) / (double)0x1000000); }
    }

    /// <summary>
    /// A random float between min and max, both included.
    /// </summary>
    public static float Range(float min, float max)
    {
        return min + (max - min) * value;
    }

    /// <summary>
    /// A random int from min (included) to max (excluded); min if the range is empty.
    /// </summary>
    public static int Range(int min, int max)
    {
        // System.Random throws when max is less than min; here an empty range gives min instead.
        if (max <= min)
        {
            return min;
        }
        return random.Next(min, max);
    }
}
