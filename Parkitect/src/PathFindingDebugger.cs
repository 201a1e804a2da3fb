using System.Collections.Generic;
using UnityEngine;

// Shows a search of Pathfinding.runDebug while it runs: the nodes still open (yellow) and those already
// expanded (green), each with a line to the node it was reached from.
public class PathFindingDebugger : MonoBehaviour
{
    public List<Pathfinding.PathNode> openNodes;

    public List<Pathfinding.PathNode> closedNodes;

    private void OnDrawGizmos()
    {
        drawNodes(closedNodes, Color.green);
        drawNodes(openNodes, Color.yellow);
    }

    private void drawNodes(List<Pathfinding.PathNode> nodes, Color color)
    {
        if (nodes == null)
        {
            return;
        }

        Gizmos.color = color;
        foreach (Pathfinding.PathNode node in nodes)
        {
            if (node == null)
            {
                continue;
            }

            Vector3 position = getPosition(node);
            // A short vertical tick marks each node.
            Gizmos.DrawLine(position, position + Vector3.up * 0.25f);
            if (node.parentNode != null)
            {
                // The line to the parent shows the tree the search has built.
                Gizmos.DrawLine(position, getPosition(node.parentNode));
            }
        }
    }

    private static Vector3 getPosition(Pathfinding.PathNode node)
    {
        // The 0.5 offsets centre the marker on the tile in x and z. y is used as is.
        return new Vector3(node.x + 0.5f, node.y, node.z + 0.5f);
    }
}
