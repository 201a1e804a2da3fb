/*
 * Runs an A* search over the park's block grid from the tile under one world position to the tile
 * under another, and writes the route into a list the caller owns. The constructor looks up both
 * tiles, caches their nodes and seeds the open heap. run() or runDebug() then calls isFinished()
 * repeatedly; each call pops the lowest-f node and either finishes or expands it. Scratch state
 * lives in a PathfindingData taken from a static locked pool and returned when the search ends.
 * Transport rides add station nodes whose cost comes from ride time and fee instead of walking.
 */
using Parkitect.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/**
 * This class handles the path from a coordinate to another coordinate.
 * How to use: Call the Pathfinding(...) constructor
 *             and then call run() or runDebug(...)
 *             
 *  To get the result: read the path list passed to the constructor
 **/
public class Pathfinding {

    /// <summary>
    /// Per-search scratch state shared by all nodes during expansion. Instances are pooled, so
    /// clear() must leave every collection empty before reuse.
    /// </summary>
    public class PathfindingData {
        public PathNode startNode;
        public PathNode targetNode;
        public IPathfindingAgent pathfindingAgent;
        /// <summary>
        /// Open set ordered by Comparer on f, so ExtractMin yields the cheapest estimated route.
        /// </summary>
        public BinaryHeap<PathNode> openNodes = new BinaryHeap<PathNode>(500, new Comparer());
        /// <summary>
        /// Expanded nodes in expansion order; besides clear(), only runDebug reads this list.
        /// </summary>
        public List<PathNode> closedNodes = new List<PathNode>(500);
        /// <summary>
        /// Scratch list refilled by fillReachableNodesList for each expanded node.
        /// </summary>
        public List<PathNode> reachableNodes = new List<PathNode>(4);
        public NodeCache nodeCache;

        public PathNode getPathNodeInstance() {
            return new PathNode();
        }

        public void returnPathNodeInstance(PathNode pathNode) {

        }

        /// <summary>
        /// Node objects are not reset here; they are dropped with the cache and new ones are
        /// allocated, so stale expanded/isOpen flags cannot carry into the next search.
        /// </summary>
        public void clear() {
            openNodes.Clear();
            closedNodes.Clear();
            reachableNodes.Clear();

            if (nodeCache != null) {
                nodeCache.clear();
            }
        }

        /// <summary>
        /// Maps a tile coordinate to one node instance, so a tile reached from several neighbours
        /// shares one g, f and parent instead of producing duplicate heap entries.
        /// </summary>
        public class NodeCache {  

            private Dictionary<int, PathNode> pathNodes = new Dictionary<int, PathNode>(500);
            private int xSize, ySize, zSize;

            public NodeCache(int x, int y, int z) {
                this.xSize = x;
                this.ySize = y;
                this.zSize = z;
            }

            public PathNode cacheNode(PathNode node) {
                // Overwrites any node already stored under the same key.
                pathNodes[getPathNodeIndex(node.x, node.y, node.z)] = node;
                return node;
            }

            public PathNode getNodeAt(int x, float y, int z) {
                int coordinateIndex = getPathNodeIndex(x, y, z);
                PathNode node = null;
                pathNodes.TryGetValue(coordinateIndex, out node);
                // Null when no node has been created for that tile during this search.
                return node;
            }

            /// <summary>
            /// Heights are keyed in half-unit steps. Example: xSize 10, stored ySize 10, at (4,
            /// 1.5, 2): 4 + 3*10 + 2*10*20 = 434.
            /// </summary>
            private int getPathNodeIndex(int x, float y, int z) {
                return x + Mathf.RoundToInt(y / 0.5f) * xSize + z * xSize * Mathf.RoundToInt(ySize / 0.5f);
            }

            public void clear() {
                pathNodes.Clear();
            }
        }
    }

    /// <summary>
    /// f = g + heuristic, g = cost from start; expanded means closed, isOpen means in the heap.
    /// costs is added to g when the node is reached.
    /// </summary>
    public class PathNode {

        public float f;
        public float g;

        public bool expanded;
        public bool isOpen;

        public float costs;
        public int x;
        public float y;
        public int z;

        public PathNode parentNode;

        public PathNode() {
        }

        /// <summary>
        /// Adds the tile's connected neighbours that can be walked on. A neighbour with no node yet
        /// gets one, either a station entrance node or a plain node, and is cached, so that choice
        /// holds for the rest of the search.
        /// </summary>
        public virtual void fillReachableNodesList(PathfindingData pathfindingData, bool canUseTransportRides) {
            Block block = GameController.Instance.park.blockData.getBlock(x, y, z);
            if (block == null) return;
            
            //iterate all connected neighbours and add it to the open list if possible
            foreach (var neighbour in block.getConnected()) {
                PathNode neighbourNode = pathfindingData.nodeCache.getNodeAt(neighbour.block.tilePosition.x, neighbour.block.tilePosition.y, neighbour.block.tilePosition.z);
                // True for the start or the target, which the constructor cached; these skip the
                // passability checks below, so a target on a non-walkable tile is still reachable.
                bool isStart = neighbourNode == pathfindingData.startNode || neighbourNode == pathfindingData.targetNode;
                if (!isStart && (!neighbour.block.canPathThrough() || !neighbour.block.canBeSteppedOn(block, pathfindingData.pathfindingAgent))) {
                    continue;
                }

                if (neighbourNode == null) {
                    // when we can use transport rides, create PathToAttraction nodes for an attraction once
                    if (canUseTransportRides && neighbour.block is PathToAttraction) {
                        PathToAttraction pathToAttraction = neighbour.block as PathToAttraction;
                        var stationController = pathToAttraction.getStationController();
                        var neighborAttraction = stationController == null ? null : stationController.getAttraction();

                        if (neighborAttraction != null) {
                            // A ride that cannot transport, is refused by the agent, has a closed
                            // queue or has no entrance drops this neighbour.
                            if(!neighborAttraction.canBeUsedForTransportation() || !pathfindingData.pathfindingAgent.canUseForPathfinding(neighborAttraction) || !neighborAttraction.queueCanBeEntered() || stationController.getEntrance() == null) {
                                if (!isStart) continue;
                            }

                            neighbourNode = new StationPathNode { 
                                stationController = stationController,
                                enter = true,
                            };
                        }
                    }

                    // Also covers a PathToAttraction without an attraction, or rides being
                    // disabled.
                    if (neighbourNode == null) {
                        neighbourNode = pathfindingData.getPathNodeInstance();
                    }

                    neighbourNode.x = neighbour.block.tilePosition.x;
                    neighbourNode.y = neighbour.block.tilePosition.y;
                    neighbourNode.z = neighbour.block.tilePosition.z;
                    pathfindingData.nodeCache.cacheNode(neighbourNode);
                }

                pathfindingData.reachableNodes.Add(neighbourNode);
            }
        }

        /// <summary>
        /// Manhattan distance times the agent's multiplier for this block pair. Example: (3,1,4) to
        /// (4,1.5,4) gives 1.5; with multiplier 2 the cost is 3.
        /// </summary>
        public virtual float calculateCosts(PathNode fromNode, IPathfindingAgent pathfindingAgent) {
            var fromBlock = GameController.Instance.park.blockData.getBlock(fromNode.x, fromNode.y, fromNode.z);
            var currentBlock = GameController.Instance.park.blockData.getBlock(this.x, this.y, this.z);

            return (Mathf.Abs(this.x - fromNode.x) + Mathf.Abs(this.y - fromNode.y) + Mathf.Abs(this.z - fromNode.z)) * costsPerUnitWalked * pathfindingAgent.pathfindingCostsMultiplier(fromBlock, currentBlock);
        }

        public bool isEqualTo(PathNode n2) {
            if (n2 == null) return false;
            // Compares coordinates exactly, including the float height.
            return x == n2.x && y == n2.y && z == n2.z;
        }

        public void clear() {
            f = 0;
            g = 0;
            expanded = false;
            isOpen = false;
            costs = 0;
            parentNode = null;
        }
    }

    public class SpecialPathNode : PathNode {

    }

    /// <summary>
    /// This path node denotes a path way to enter a station. It will be referenced by that station exits.
    /// </summary>
    public class StationPathNode : SpecialPathNode {

        /// <summary>
        /// Instance of the station that can be entered.
        /// </summary>
        public StationController stationController;

        /// <summary>
        /// Whether this node is an entrance to an attraction.
        /// </summary>
        public bool enter;
        
        public StationPathNode() {
        }


        /// <summary>
        /// Exit nodes behave like plain tiles. An entrance node instead links to the exit tile of
        /// every other station of the same ride that has an exit, which models riding from here to
        /// there.
        /// </summary>
        public override void fillReachableNodesList(PathfindingData pathfindingData, bool canUseTransportRides) {
            if (!enter) {
                base.fillReachableNodesList(pathfindingData, canUseTransportRides);
            } else {
                foreach (var station in stationController.getAttraction().getStationControllers()) {
                    if (station == this.stationController || station.getExit() == null) continue;
                    
                    PathNode node = pathfindingData.nodeCache.getNodeAt(station.getExit().tilePosition.x, station.getExit().tilePosition.y, station.getExit().tilePosition.z);
                    
                    // Exit nodes are created with enter = false, so expanding them walks onward
                    // instead of riding again.
                    if (node == null) {
                        node = new StationPathNode {
                            stationController = station,
                            enter = false,
                        };
                        
                        node.x = station.getExit().tilePosition.x;
                        node.y = station.getExit().tilePosition.y;
                        node.z = station.getExit().tilePosition.z;

                        pathfindingData.nodeCache.cacheNode(node);
                    }
                    pathfindingData.reachableNodes.Add(node);
                }
            }
        }

        /// <summary>
        /// From another station node: ride time plus fee per distance times 100, e.g. fee 2 over
        /// distance 40 adds 5. Reaching an entrance from a walking tile instead costs the walk plus
        /// the station's average waiting time.
        /// </summary>
        public override float calculateCosts(PathNode fromNode, IPathfindingAgent pathfindingAgent) {
            if (fromNode is StationPathNode) {
                var attraction = this.stationController.getAttraction();

                var fromStationPathNode = fromNode as StationPathNode;
                var time = attraction.calculateRequiredTimeForTransportationBetweenStations(fromStationPathNode.stationController, this.stationController);
                float travelledDistance = Vector3.Distance(fromStationPathNode.stationController.getEntrance().centerPosition, this.stationController.getExit().centerPosition);
                float costs = attraction.entranceFee / travelledDistance;
                time += costs * costsPerPricePerTravelledDistanceOnRide;
                return time;
            } else {
                return base.calculateCosts(fromNode, pathfindingAgent) + stationController.getAverageWaitingTime();
            }
        }
    }

    private const float costsPerUnitWalked = 1;
    private const float costsPerPricePerTravelledDistanceOnRide = 100;


    /// <summary>
    /// Tile coordinates of the start and target blocks.
    /// </summary>
    int fX, fZ, tX, tZ;
    float fY, tY;
	
	PathNode startNode;
	PathNode targetNode;

    List<PathNode> path;
	
	/// <summary>
	/// Read by expandNode; the constructor does not set it, so set it before running.
	/// </summary>
	public bool canUseTransportRides;

    /// <summary>
    /// When set, runDebug hands it the live open and closed lists each step.
    /// </summary>
    public PathFindingDebugger pathFindingDebugger;
	
	private PathfindingData pathfindingData;

    /// <summary>
    /// Shared by every Pathfinding instance; get and return lock it.
    /// </summary>
    private static Stack<PathfindingData> pathfindingDataStack = new Stack<PathfindingData>(100);

    /// <summary>
    /// <para>Constructs a new pathfinding object. Does not actually make it find a path until run() or runDebug() is called.</para>
    /// The found path is written into the given path list.
    /// </summary>
    /// <param name="from">From vector</param>
    /// <param name="to">To vector</param>
    public Pathfinding(Vector3 from, Vector3 to, IPathfindingAgent pathfindingAgent, List<PathNode> path) {
        this.path = path;
        // Cleared first, so each early return below leaves an empty path.
        path.Clear();

        // For a person the connectivity map can reject the pair up front; pathfindingData then
        // stays null and run does nothing.
        if(pathfindingAgent is Person && !ConnectivityMapper.Instance.canReach(pathfindingAgent as Person, from, to)) {
	        return;
        }

	    pathfindingData = getPathfindingData();
	    
        Block fStart = GameController.Instance.park.blockData.getBlock(from);
        Block fTarget = GameController.Instance.park.blockData.getBlock(to);

        if (fStart == null || fTarget == null) {
            return;
        }

        fX = fStart.tilePosition.x;
        fY = fStart.tilePosition.y;
        fZ = fStart.tilePosition.z;
        tX = fTarget.tilePosition.x;
        tY = fTarget.tilePosition.y;
        tZ = fTarget.tilePosition.z;

        startNode = pathfindingData.getPathNodeInstance();
        startNode.x = fX;
        startNode.y = fY;
        startNode.z = fZ;
        // Caching start and target lets neighbours resolve to these exact instances, which the
        // isStart check in fillReachableNodesList relies on.
        pathfindingData.nodeCache.cacheNode(startNode);

        targetNode = pathfindingData.getPathNodeInstance();
        targetNode.x = tX;
        targetNode.y = tY;
        targetNode.z = tZ;
        pathfindingData.nodeCache.cacheNode(targetNode);
        
        this.pathfindingData.startNode = this.startNode;
        this.pathfindingData.targetNode = this.targetNode;
        this.pathfindingData.pathfindingAgent = pathfindingAgent;
        // The start node is fresh, so its g and f start at 0.
        this.pathfindingData.openNodes.Insert(this.startNode);
    }

    private static PathfindingData getPathfindingData() {
        lock (pathfindingDataStack) {
            if (pathfindingDataStack.Count > 0) {
                return pathfindingDataStack.Pop();
            } else {
                // The cache gets the park height doubled, matching the half-unit height keys.
                return new PathfindingData {
	                nodeCache = new PathfindingData.NodeCache(GameController.Instance.park.xSize,
		                Mathf.RoundToInt(GameController.Instance.park.ySize / 0.5f),
		                GameController.Instance.park.zSize)
                };
            }
        }
    }

    private static void returnPathfindingData(PathfindingData pathfindingData) {
        lock (pathfindingDataStack) {
            pathfindingData.clear();
            pathfindingDataStack.Push(pathfindingData);
        }
    }

    public static void cleanup() {
        pathfindingDataStack.Clear();
    }

    /// <summary>
    /// One A* step. It returns true when the heap is empty (no route, path stays empty) or the
    /// target is popped; both cases return the data to the pool and null the field, so later calls
    /// return true at once.
    /// </summary>
    public bool isFinished () {
		if (pathfindingData == null || pathfindingData.openNodes.Count <= 0) {
            returnPathfindingData();
			return true;
		}
		
		PathNode selectedNode = pathfindingData.openNodes.ExtractMin(); 
		selectedNode.isOpen = false;
		// The target is checked on extraction rather than insertion, so a cheaper route found
		// later can still replace its parent before it is accepted. If start and target share a
		// tile, the start node matches here and the path holds just that node.
		if (selectedNode.isEqualTo(targetNode)) {
			this.reconstructPath(selectedNode, startNode);
            returnPathfindingData();
            return true;
        }
		
		expandNode(selectedNode);
		
		return false;
    }

    private void returnPathfindingData() {
        if (pathfindingData != null) {
            returnPathfindingData(pathfindingData);
            pathfindingData = null;
        }
    }

    /// <summary>
    /// Performs the pathfinding and returns when completed
    /// </summary>
    public void run() {
		// Stops as soon as isFinished reports completion.
		while (pathfindingData != null && pathfindingData.openNodes.Count > 0) {
			if (isFinished()) break;
		}
    }

    /// <summary>
    /// Returns enumerator to allow to follow the process of the pathfinding
    /// </summary>
    /// <param name="stepThrough"></param>
    /// <returns></returns>
    public IEnumerator runDebug(bool stepThrough) {
        while (pathfindingData != null && pathfindingData.openNodes.Count > 0) {

            if (pathFindingDebugger != null) {
                // These are live references; after the search they belong to the pool and get
                // cleared.
                pathFindingDebugger.openNodes = pathfindingData.openNodes.List;
                pathFindingDebugger.closedNodes = pathfindingData.closedNodes;
            }

            if (isFinished()) break;
            // Without stepThrough each step waits 0.1 s; with it each step takes one frame.
            if (!stepThrough) {
                yield return new WaitForSeconds(0.1f);
            } else {
                yield return null;//waits until next frame
            }
        }
    }

    /**
     * Expands a node and adds its neighbours to the open nodes list (if applicable)
     **/
    private void expandNode(PathNode expandedNode) {
        // Closing the node first keeps it out of its own neighbours' updates and makes later
        // visits skip it.
        expandedNode.expanded = true;
        pathfindingData.closedNodes.Add(expandedNode);

        //go through all neighbours
		
		pathfindingData.reachableNodes.Clear();
        expandedNode.fillReachableNodesList(pathfindingData, canUseTransportRides);
		
		for (int i = 0; i < pathfindingData.reachableNodes.Count; i++) {
			var pathNode = pathfindingData.reachableNodes[i];
			float diffX = Mathf.Abs(pathNode.x - pathfindingData.targetNode.x);
			float diffY = Mathf.Abs(pathNode.y - pathfindingData.targetNode.y);
			float diffZ = Mathf.Abs(pathNode.z - pathfindingData.targetNode.z);

			if (pathNode.expanded) continue;

			// Example: parent g 4, edge 1.5, costs 0 gives g 5.5; offsets 3, 0, 4 give h 5, so f
			// 10.5.
			float g = pathNode.calculateCosts(expandedNode, pathfindingData.pathfindingAgent) + pathNode.costs + expandedNode.g;
			float h = Mathf.Sqrt(diffX * diffX + diffY * diffY + diffZ * diffZ);
			float f = g + h;
			bool isOpen = pathNode.isOpen;
			// An open node keeps its parent when the new f is worse; an equal f replaces it.
			if (isOpen && f > pathNode.f) continue;
			pathNode.parentNode = expandedNode;
			pathNode.g = g;
			pathNode.f = f;
			if (!isOpen) {
				pathNode.isOpen = true;
				pathfindingData.openNodes.Insert(pathNode);
			} else {
				// Re-positions the node in the heap after its f changed.
				pathfindingData.openNodes.Update(pathNode);
			}
		}
    }

    /**
     * Method for reconstructing the path from parentNode link.
     **/
    private void reconstructPath (PathNode pathNode, PathNode startNode) {
        // Follows parent links from the target, adding each node, and stops after adding the
        // start, so the list runs target first and ends with the start. PathNode does not override
        // Equals, so this compares references.
        PathNode currentNode = null;
        do {
            currentNode = pathNode;
            path.Add(pathNode);
            pathNode = pathNode.parentNode;
        } while (!startNode.Equals(currentNode));
    }

    private class Comparer : IComparer<PathNode> {
        public Comparer() {
        }

        /// <summary>
        /// Ascending f, so the heap's minimum is the lowest estimated total cost.
        /// </summary>
        public int Compare(PathNode x, PathNode y) {
            return x.f.CompareTo(y.f);
        }
    }
}
