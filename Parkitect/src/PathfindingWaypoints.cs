/*
 * Turns a Waypoints set into an undirected graph in shared scratch lists, runs A* from the start
 * waypoint's index to the end's with straight-line distance as both edge cost and estimate, and
 * reads the route back through cameFrom. prepareGraph resets the scratch lists on every call and a
 * lock guards them, so concurrent calls take turns. cleanup later trims a found path against a
 * person's current position.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds the way along the waypoints of a building or flat ride (A* over the waypoint graph; connections can be
/// walked both ways). A path is a list of world positions with the destination first and the next position to walk
/// to last, as PopPositionFromWaypointPath takes them.
/// </summary>
public class PathfindingWaypoints
{
    private static PathfindingWaypoints instance;

    public static PathfindingWaypoints Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new PathfindingWaypoints();
            }

            return instance;
        }
    }

    /// <summary>
    /// Scratch state indexed by waypoint index and reused between calls; neighbours only grows, and
    /// its inner lists are cleared and refilled.
    /// </summary>
    private readonly List<List<int>> neighbours = new List<List<int>>();
    private readonly List<Vector3> positions = new List<Vector3>();
    private readonly List<float> costs = new List<float>();
    private readonly List<float> estimates = new List<float>();
    /// <summary>
    /// -1 marks no predecessor, which ends the walk back from end at start.
    /// </summary>
    private readonly List<int> cameFrom = new List<int>();
    private readonly List<bool> closed = new List<bool>();
    private readonly List<int> open = new List<int>();

    public List<Vector3> findPath(Waypoints waypoints, Waypoint startWaypoint, Waypoint endWaypoint)
    {
        List<Vector3> path = new List<Vector3>();
        if (waypoints == null || startWaypoint == null || endWaypoint == null)
        {
            return path;
        }

        // All calls share the scratch lists, so one search runs at a time.
        lock (this)
        {
            IList<Waypoint> waypointList = waypoints.waypoints;
            int start = waypointList.IndexOf(startWaypoint);
            int end = waypointList.IndexOf(endWaypoint);

            // the cached matrix can be read off the main thread, where people find their paths
            Matrix4x4 localToWorld = waypoints.cachedTransform != null
                ? waypoints.cachedTransform.localToWorldMatrix
                : waypoints.transform.localToWorldMatrix;
            // A waypoint not in the list gives index -1, and the path is then the straight line,
            // destination first.
            if (start < 0 || end < 0)
            {
                path.Add(localToWorld.MultiplyPoint3x4(endWaypoint.localPosition));
                path.Add(localToWorld.MultiplyPoint3x4(startWaypoint.localPosition));
                return path;
            }

            prepareGraph(waypointList, localToWorld);

            costs[start] = 0f;
            // estimates holds the cost so far plus the straight-line distance to end; a straight
            // line never overestimates, so the first time end is taken from open its route is a
            // shortest one.
            estimates[start] = Vector3.Distance(positions[start], positions[end]);
            open.Add(start);

            while (open.Count > 0)
            {
                // Linear scan for the open entry with the lowest estimate; on a tie the earliest
                // entry wins.
                int openIndex = 0;
                for (int i = 1; i < open.Count; i++)
                {
                    if (estimates[open[i]] < estimates[open[openIndex]])
                    {
                        openIndex = i;
                    }
                }

                int current = open[openIndex];
                open.RemoveAt(openIndex);
                if (current == end)
                {
                    break;
                }

                closed[current] = true;

                List<int> currentNeighbours = neighbours[current];
                for (int i = 0; i < currentNeighbours.Count; i++)
                {
                    int neighbour = currentNeighbours[i];
                    if (closed[neighbour])
                    {
                        continue;
                    }

                    float cost = costs[current] + Vector3.Distance(positions[current], positions[neighbour]);
                    if (cost >= costs[neighbour])
                    {
                        continue;
                    }

                    // An infinite cost means the node was never reached and is not yet in open; a
                    // finite one means it is already in open, since closed nodes were skipped
                    // above.
                    if (float.IsPositiveInfinity(costs[neighbour]))
                    {
                        open.Add(neighbour);
                    }

                    costs[neighbour] = cost;
                    estimates[neighbour] = cost + Vector3.Distance(positions[neighbour], positions[end]);
                    cameFrom[neighbour] = current;
                }
            }

            // When start == end, cameFrom[end] stays -1 although end is reached; the result is
            // then a single position.
            if (end != start && cameFrom[end] < 0)
            {
                // not connected: walk straight over
                path.Add(positions[end]);
                path.Add(positions[start]);
                return path;
            }

            // Walks back from end to start: cameFrom[3] = 2, cameFrom[2] = 0, cameFrom[0] = -1
            // gives positions 3, 2, 0, destination first.
            for (int index = end; index >= 0; index = cameFrom[index])
            {
                path.Add(positions[index]);
            }
        }

        return path;
    }

    private void prepareGraph(IList<Waypoint> waypointList, Matrix4x4 localToWorld)
    {
        int count = waypointList.Count;
        // Grows only, so the inner lists are reused; entries past count keep old data but are
        // never read in this call.
        while (neighbours.Count < count)
        {
            neighbours.Add(new List<int>());
        }

        positions.Clear();
        costs.Clear();
        estimates.Clear();
        cameFrom.Clear();
        closed.Clear();
        open.Clear();

        for (int i = 0; i < count; i++)
        {
            neighbours[i].Clear();
            positions.Add(localToWorld.MultiplyPoint3x4(waypointList[i].localPosition));
            costs.Add(float.PositiveInfinity);
            estimates.Add(float.PositiveInfinity);
            cameFrom.Add(-1);
            closed.Add(false);
        }

        for (int i = 0; i < count; i++)
        {
            foreach (int connected in waypointList[i].connectedTo)
            {
                // Out-of-range and self connections are skipped.
                if (connected < 0 || connected >= count || connected == i)
                {
                    continue;
                }

                if (!neighbours[i].Contains(connected))
                {
                    neighbours[i].Add(connected);
                }

                // The reverse edge is added too, so one stored connection can be walked both ways;
                // Contains keeps duplicates out.
                if (!neighbours[connected].Contains(i))
                {
                    neighbours[connected].Add(i);
                }
            }
        }
    }

    /// <summary>
    /// Drops the part of a path the person has already walked (after loading a savegame the path is found again from
    /// its start): everything before the position closest to the person.
    /// </summary>
    public static void cleanup(List<Vector3> path, Person person)
    {
        // There is nothing to trim in a null or one-position path.
        if (path == null || path.Count <= 1 || person == null)
        {
            return;
        }

        Vector3 personPosition = person.currentPosition;
        int closestIndex = path.Count - 1;
        float closestDistance = float.MaxValue;
        for (int i = 0; i < path.Count; i++)
        {
            // Squared distance is enough for comparing; strict < keeps the first index, on the
            // destination side, on a tie.
            float distance = (path[i] - personPosition).sqrMagnitude;
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestIndex = i;
            }
        }

        // Removes everything after the closest index, the positions nearer the start: [D, C, B, A]
        // with the person nearest B (index 2) becomes [D, C, B].
        path.RemoveRange(closestIndex + 1, path.Count - closestIndex - 1);
    }
}
