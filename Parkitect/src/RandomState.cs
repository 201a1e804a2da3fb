using UnityEngine;

/// <summary>
/// A sequence of random numbers of its own, repeatable from a seed, drawn with UnityEngine.Random without disturbing
/// the engine's sequence that other code draws from.
/// </summary>
public class RandomState
{
    private Random.State state;

    public RandomState()
    {
        // Starts from a copy of the engine's current state.
        state = Random.state;
    }

    public void setSeed(int seed)
    {
        // Seeding goes through the engine generator, so its state is saved first and restored
        // after.
        Random.State engineState = Random.state;
        Random.InitState(seed);
        state = Random.state;
        Random.state = engineState;
    }

    /// <summary>
    /// A random float between min and max, both included.
    /// </summary>
    public float getNext(float min, float max)
    {
        // Swap in, draw, keep the advanced state, then restore. This uses UnityEngine.Random, so
        // main thread only.
        Random.State engineState = Random.state;
        Random.state = state;
        float next = Random.Range(min, max);
        state = Random.state;
        Random.state = engineState;
        return next;
    }
}
