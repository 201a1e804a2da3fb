/// <summary>
/// Waits for a random time between minDelay and maxDelay seconds, so that people don't all act in the same tick.
/// </summary>
public class RandomDelayAction : BehaviourTree.Node
{
    private float minDelay;

    private float maxDelay;

    private float remainingDelay;

    public RandomDelayAction(float minDelay, float maxDelay)
    {
        this.minDelay = minDelay;
        this.maxDelay = maxDelay;
    }

    public override void initialize(BehaviourTree.DataContext dataContext)
    {
        // Drawn anew on each initialize, so every run of the node waits a different time.
        remainingDelay = RandomGenerator.Range(minDelay, maxDelay);
    }

    protected override BehaviourTree.Node.Result run(float deltaTime, BehaviourTree.DataContext dataContext)
    {
        remainingDelay -= deltaTime;
        // With minDelay 0.5 and maxDelay 2, this runs until 0.5 to 2 seconds of deltaTime have
        // passed. A zero delay succeeds on the first run.
        if (remainingDelay > 0f)
        {
            return BehaviourTree.Node.Result.RUNNING;
        }

        return BehaviourTree.Node.Result.SUCCESS;
    }
}
