/*
 * Assigns every park block a guest connectivity id and a staff connectivity id, so that two blocks
 * are mutually reachable when they share an id. executeRemapping resets all ids to 0 and then runs
 * breadth-first floods, one per block that is still unlabeled, first for guests and then for
 * staff. The floods use a single queue, and the guest flood also jumps from an attraction's
 * entrance to its stations' exits and entrances. Remapping can be requested for later through
 * triggerRemapping and then done in run, or done at once; the canReach queries compare ids under
 * the same lock that remapping holds.
 */
using System.Collections.Generic;

using UnityEngine;

public class ConnectivityMapper
{
    private static ConnectivityMapper __instance;

    /// <summary>
    /// Pending-remap flag. Any number of triggerRemapping calls made before the next run collapse
    /// into a single remapping.
    /// </summary>
    private bool remap;

    /// <summary>
    /// Work queue shared by both flood methods. Each flood drains it completely before returning,
    /// so it starts empty for the next flood.
    /// </summary>
    private Queue<Block> blockQueue = new Queue<Block>();

    /// <summary>
    /// Passed to canBeSteppedOn during the floods. Both agents accept every attraction and use a
    /// cost multiplier of 1; they differ only in what isEmployee returns.
    /// </summary>
    private DummyPathfindingAgent guestPathfindingAgent = new DummyPathfindingAgent( false );
    private DummyPathfindingAgent employeePathfindingAgent = new DummyPathfindingAgent( true );
    
    public static ConnectivityMapper Instance
    {
        get
        {
            if ( __instance == null )
            {
                __instance = new ConnectivityMapper();
            }

            return __instance;
        }
    }
    
    /// <summary>
    /// Performs the deferred remapping, but only if one was requested since the last remap, and
    /// then clears the request.
    /// </summary>
    public void run()
    {
        if ( !remap )
        {
            return;
        }
        
        executeRemapping();

        remap = false;
    }

    /// <summary>
    /// Drops the singleton so that the next Instance access builds a fresh mapper with no pending
    /// flag and new agents.
    /// </summary>
    public void cleanup()
    {
        __instance = null;
    }

    private class DummyPathfindingAgent : IPathfindingAgent {
        private bool employee;

        public DummyPathfindingAgent( bool employee )
        {
            this.employee = employee;
        }
        
        public bool canUseForPathfinding(Attraction attraction)
        {
            return true;
        }

        public float pathfindingCostsMultiplier(Block fromBlock, Block toBlock)
        {
            return 1;
        }

        public bool isEmployee()
        {
            return employee;
        }
    }

    private void executeRemapping()
    {
        // Holds the same lock as canReachGuests and canReachEmployees, so those queries never
        // observe ids that are halfway through being reset or flooded.
        lock ( this )
        {
            // first reset all blocks connectivity ids to 0 
            IList<Block> allBlocks = GameController.Instance.park.blockData.getAllBlocks();
            for ( int i = 0; i < allBlocks.Count; i++ )
            {
                Block block = allBlocks[i];
                block.connectivityIDGuests = 0;
                block.connectivityIDStaff = 0;
            }

            // Ids start at 1, and 0 means unlabeled. A block that fails the flood's type test
            // still uses up an id but keeps 0, so ids can have gaps. Example: blocks [path A,
            // tree, path B not connected to A] give A id 1, the tree's flood raises the counter to
            // 2 but leaves the tree at 0, and B gets id 3.
            ushort connectivityIDGuests = 0;
            for ( int i = 0; i < allBlocks.Count; i++ )
            {
                Block block = allBlocks[i];
                if ( block.connectivityIDGuests == 0 )
                {
                    connectivityIDGuests++;
                    floodConnectivityGuests( block, connectivityIDGuests );
                }
            }
            
            // Staff get a separate numbering over the same blocks, because staff may walk on block
            // types that guests cannot and the reverse.
            ushort connectivityIDStaff = 0;
            for ( int i = 0; i < allBlocks.Count; i++ )
            {
                Block block = allBlocks[i];
                if ( block.connectivityIDStaff == 0 )
                {
                    connectivityIDStaff++;
                    floodConnectivityStaff( block, connectivityIDStaff );
                }
            }
        }
    }

    private void floodConnectivityGuests( Block floodStartBlock, ushort connectivityID )
    {
        blockQueue.Enqueue(floodStartBlock);
        while (blockQueue.Count > 0)
        {
            // A block is skipped if it already has the current id or a higher one, or if guests
            // cannot stand on it. A block that holds a lower, nonzero id from an earlier flood is
            // relabeled. Example: flood 1 labels the paths around a ride exit, flood 2 starts from
            // the queue side, reaches that exit through the entrance's station links, and relabels
            // those paths as 2.
            Block block = blockQueue.Dequeue();
            if (block.connectivityIDGuests >= connectivityID || block is EmployeePath ||
                (!(block is Path) && !(block is EntranceExit) && !(block is Shop)))
                continue;
            block.connectivityIDGuests = connectivityID;
            // An attraction's entrance also leads to every station's exit and queue entrance. This
            // joins the queue side and the exit side into one component even when no path links
            // them. The enqueued blocks go through the same type test when they are dequeued.
            if (block is Entrance)
            {
                Entrance entrance = block as Entrance;
                // An entrance with no attraction keeps its id, but its neighbours are not explored
                // from it.
                if (entrance.attraction == null)
                    continue;
                IList<StationController> stationControllers = entrance.attraction.getStationControllers();
                for (int i = 0; i < stationControllers.Count; i++)
                {
                    Exit exit = stationControllers[i].getExit();
                    if (exit != null)
                    {
                        blockQueue.Enqueue( exit );
                    }

                    Entrance queueEntrance = stationControllers[i].getEntrance();
                    if (queueEntrance != null)
                    {
                        blockQueue.Enqueue( queueEntrance );
                    }
                }
            }

            foreach( BlockNeighbour blockNeighbour in block.getConnected() )
            {
                // This pre-check only reduces duplicate enqueues. The test after dequeue is still
                // needed, because a block can be enqueued twice before it is labeled.
                if (blockNeighbour.block.connectivityIDGuests < connectivityID && blockNeighbour.block.canBeSteppedOn(block, guestPathfindingAgent ) )
                {
                    blockQueue.Enqueue(blockNeighbour.block);
                }
            }
        }
    }

    private void floodConnectivityStaff( Block floodStartBlock, ushort connectivityID )
    {
        blockQueue.Enqueue(floodStartBlock);
        while (blockQueue.Count > 0)
        {
            Block block = blockQueue.Dequeue();
            // Staff may also use utility building platforms and transport systems, and employee
            // paths are not excluded. There is no jump between an entrance and its stations here.
            if ( block.connectivityIDStaff >= connectivityID || ( !( block is Path ) && !( block is EntranceExit ) && !( block is Shop ) && !(block is UtilityBuildingPlatform ) && ! ( block is TransportSystem ) ) )
                continue;
            block.connectivityIDStaff = connectivityID;

            foreach( BlockNeighbour blockNeighbour in block.getConnected() )
            {
                if (blockNeighbour.block.connectivityIDStaff < connectivityID && blockNeighbour.block.canBeSteppedOn(block, employeePathfindingAgent ) )
                {
                    blockQueue.Enqueue(blockNeighbour.block);
                }
            }
        }
    }

    public void triggerRemapping()
    {
        remap = true;
    }

    /// <summary>
    /// Remaps synchronously on the caller's thread and also cancels any remap still pending for
    /// run.
    /// </summary>
    public void triggerInstantRemapping()
    {
        executeRemapping();
        remap = false;
    }

    public void triggerInstantRemappingIfRequired()
    {
        if ( remap )
        {
            triggerInstantRemapping();
        }
    }

    /// <summary>
    /// Guests and employees use their own id sets. Any other kind of Person is treated as unable to
    /// reach anything.
    /// </summary>
    public bool canReach( Person person, Vector3 fromPosition, Vector3 toPosition )
    {
        if ( person is Guest )
        {
            return canReachGuests( fromPosition, toPosition );
        }
        else if ( person is Employee )
        {
            return canReachEmployees( fromPosition, toPosition );
        }

        return false;
    }
    
    public bool canReachGuests(Vector3 fromPosition, Vector3 toPosition)
    {
        lock (this)
        {
            Block fromBlock = GameController.Instance.park.blockData.getBlock(fromPosition);
            // A from-block with id 0 is either unwalkable or not yet mapped. The method returns
            // false in that case, even when both positions fall on the same block.
            if (fromBlock == null || fromBlock.connectivityIDGuests == 0)
                return false;
            Block toBlock = GameController.Instance.park.blockData.getBlock(toPosition);
            if (toBlock == null)
                return false;

            return fromBlock.connectivityIDGuests == toBlock.connectivityIDGuests;
        }
    }
    
    public bool canReachEmployees(Vector3 fromPosition, Vector3 toPosition)
    {
        // A position with no block yields null, and the overload below then returns false.
        Block fromBlock = GameController.Instance.park.blockData.getBlock(fromPosition);
        Block toBlock = GameController.Instance.park.blockData.getBlock(toPosition);

        return canReachEmployees( fromBlock, toBlock );
    }

    public bool canReachEmployees( Block fromBlock, Block toBlock )
    {
        lock (this)
        {
            if (fromBlock == null || fromBlock.connectivityIDStaff == 0 || toBlock == null)
                return false;

            return fromBlock.connectivityIDStaff == toBlock.connectivityIDStaff;
        }
    }
}
