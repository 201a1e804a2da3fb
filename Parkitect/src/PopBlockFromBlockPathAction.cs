using System.Collections.Generic;

/// <summary>
/// Takes the next node of a block path (as FindBlockPathAction leaves it: the next node is the last element) and
/// stores its block under outBlock (null if the block is gone). Fails when the path has been walked completely.
/// </summary>
public class PopBlockFromBlockPathAction : BehaviourTree.Node
{
    private string inPath;

    private string outBlock;

    public PopBlockFromBlockPathAction(string inPath, string outBlock)
    {
        this.inPath = inPath;
        this.outBlock = outBlock;
    }

    protected override BehaviourTree.Node.Result run(float deltaTime, BehaviourTree.DataContext dataContext)
    {
        List<Pathfinding.PathNode> path = dataContext.get<List<Pathfinding.PathNode>>(inPath);
        // A missing or empty path fails and leaves outBlock unchanged.
        if (path == null || path.Count <= 0)
        {
            return BehaviourTree.Node.Result.FAILED;
        }

        // The path is stored with the next node last, so taking from the end avoids shifting the
        // list.
        Pathfinding.PathNode pathNode = path[path.Count - 1];
        path.RemoveAt(path.Count - 1);

        // A null block is stored too, so outBlock never keeps the previous block.
        dataContext.set(outBlock, dataContext.gameController.park.blockData.getBlock(pathNode.x, pathNode.y, pathNode.z));
        return BehaviourTree.Node.Result.SUCCESS;
    }
}
