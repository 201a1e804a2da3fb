/// <summary>
/// Who pathfinding and the connectivity map search for: decides which blocks may be stepped on (employees only on
/// employee paths), which transport rides may be used and what walking from block to block costs.
/// </summary>
public interface IPathfindingAgent
{
    bool isEmployee();

    bool canUseForPathfinding(Attraction attraction);

    /// <summary>
    /// Scales the cost of the step from fromBlock to toBlock; a higher value makes the search avoid
    /// that step.
    /// </summary>
    float pathfindingCostsMultiplier(Block fromBlock, Block toBlock);
}
