using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Takes the next position of a waypoint path (the last element; see PathfindingWaypoints.findPath) and stores it
/// under outPosition. Fails when the path has been walked completely.
/// </summary>
public class PopPositionFromWaypointPath : BehaviourTree.Node
{
    private string inPath;

    private string outPosition;

    public PopPositionFromWaypointPath(string inPath, string outPosition)
    {
        this.inPath = inPath;
        this.outPosition = outPosition;
    }

    protected override BehaviourTree.Node.Result run(float deltaTime, BehaviourTree.DataContext dataContext)
    {
        List<Vector3> path = dataContext.get<List<Vector3>>(inPath);
        if (path == null || path.Count <= 0)
        {
            // On failure outPosition keeps its previous value.
            return BehaviourTree.Node.Result.FAILED;
        }

        // The next position is last, so RemoveAt at the end never shifts the remaining path.
        Vector3 position = path[path.Count - 1];
        path.RemoveAt(path.Count - 1);

        dataContext.set(outPosition, position);
        return BehaviourTree.Node.Result.SUCCESS;
    }
}
