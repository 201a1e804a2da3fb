using UnityEngine;

/// <summary>
/// Picks the position a person walks to on a block: a random spot within the block's walk range (so people don't
/// all walk the center line), made valid for the block when coming from the person's position.
/// </summary>
public class TurnBlockIntoWalkToPositionAction : BehaviourTree.Node
{
    private string inBlock;

    private string outPosition;

    public TurnBlockIntoWalkToPositionAction(string inBlock, string outPosition)
    {
        this.inBlock = inBlock;
        this.outPosition = outPosition;
    }

    protected override BehaviourTree.Node.Result run(float deltaTime, BehaviourTree.DataContext dataContext)
    {
        // Fails when nothing is stored under inBlock.
        Block block = dataContext.get<Block>(inBlock);
        if (block == null)
        {
            return BehaviourTree.Node.Result.FAILED;
        }

        float minWalkRange = block.getMinWalkRange();
        float maxWalkRange = block.getMaxWalkRange();

        // x and z are drawn independently within the walk range from the tile position, and y is
        // the block centre's height. makeValidWalkToPosition then adjusts the point for the
        // approach from the person's position.
        Vector3 walkTo = new Vector3(
            block.tilePosition.x + RandomGenerator.Range(minWalkRange, maxWalkRange),
            block.centerPosition.y,
            block.tilePosition.z + RandomGenerator.Range(minWalkRange, maxWalkRange));

        dataContext.set(outPosition, block.makeValidWalkToPosition(dataContext.person.currentPosition, walkTo));
        return BehaviourTree.Node.Result.SUCCESS;
    }
}
