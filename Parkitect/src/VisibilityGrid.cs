using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Array = System.Array;
using Debug = UnityEngine.Debug;

/**
 * A grid that tracks some information for each "cell" of the park. Each cell needs to be tracked separately, since
 * each one is either visible (or not) from any arbitrary point on the map, and can have separate contents. Since
 * converting an arbitrary mesh into a list of filled cells is relatively expensive, the grid will hold a list of such
 * pre-calculated cells per visibility-affecting mesh (i.e. buildings, other scenery, ...). Some more metadata is
 * stored for each mesh for performance:
 *
 * - octree bounding boxes: the octree is used to look up the objects near a given position
 *
 * Whenever an object somewhere in the grid changes, we need to recalculate the visibility score of all cells
 * within DIRTY_MARK_DISTANCE.
 *
 * To prevent excessive recalculations being triggered by the visibility score algorithm, a dirty flag is used per
 * unit cell.
 */
public class VisibilityGrid
{
    public delegate void ScoreChangedHandler(VisibilityGridCell cell);

    /// <summary>
    /// Each unit cell is split into 2×2×2 sub-cells of this size, one bit each in a byte mask.
    /// castRay doubles its coordinates for this reason.
    /// </summary>
    public const float CELL_SIZE = 0.5f;
	/// <summary>
	/// Handles are meant to stay below this count; retain wraps back to 0 once it is reached.
	/// </summary>
	private const int OBJECTS_LIMIT = 20;
    private const float VISION_DISTANCE = 8f;
    private const float AREA_OF_INFLUENCE_DISTANCE = 2f;

    // The distance over which objects will be marked as dirty. If some entity changes in the park, all object
    // within DIRTY_MARK_DISTANCE will be marked as dirty. DIRTY_MARK_DISTANCE should at least cover the area of
    // influence of the largest element in the park.
    private const int DIRTY_MARK_DISTANCE = 8;

    private readonly GameController gameController;
    private readonly Park park;
    /// <summary>
    /// Indexed by whole unit position [x, y, z]. getCell returns null for anything outside the
    /// park.
    /// </summary>
    private readonly VisibilityGridUnitCell[,,] cells;

    private readonly BoundsOctree<IVisibilityGridEntry> octree;
    private readonly int xSize;
    private readonly int ySize;
    private readonly int zSize;

    private uint nextHandle = 0;
    private bool reusingIds = false;

    //Cache
    private readonly List<IVisibilityGridEntry> collidingObjects = new List<IVisibilityGridEntry>(500);
    private readonly HashSet<Vector3> voxels = new HashSet<Vector3>( MathUtility.Vector3Comparer.Default );

	private readonly Dictionary<uint, IVisibilityGridEntry> entries = new Dictionary<uint, IVisibilityGridEntry>(); // object indices
	private readonly HashSet<uint> handledObjectHandles = new HashSet<uint>();
    private readonly ConcurrentTaskRunner taskRunner = new ConcurrentTaskRunner();


	public VisibilityGrid(Park park) : this(park.xSize, park.ySize, park.zSize)
	{
		this.park = park;
	}

	private VisibilityGrid(int xSize, int ySize, int zSize)
	{
		this.xSize = xSize;
		this.ySize = ySize;
		this.zSize = zSize;

        this.gameController = GameController.Instance;

        // The octree starts at the largest park dimension, centred on the park, with nodes no
        // smaller than one sub-cell and a looseness of 1.
        octree = new BoundsOctree<IVisibilityGridEntry>(Mathf.Max(xSize, ySize, zSize), new Vector3(xSize, ySize, zSize) * 0.5f, CELL_SIZE, 1f);

		cells = new VisibilityGridUnitCell[xSize, ySize, zSize];
		for (var x = 0; x < xSize; x++)
		{
			for (var y = 0; y < ySize; y++)
			{
				for (var z = 0; z < zSize; z++)
				{
					cells[x, y, z] = new VisibilityGridUnitCell();
				}
			}
		}

        // Only one task runs at a time. The shared caches (voxels, collidingObjects,
        // handledObjectHandles) depend on this, since they are reused across tasks without
        // locking.
        taskRunner.maxConcurrentCount = 1;

        taskRunner.runnerEndCondition = () => 
        this.gameController.isQuittingGame || park == null ||
        GameController.Instance.park != park; // cancel execution when park or game is destroyed

        taskRunner.addRunner<IVisibilityGridEntry, VoxelizeInstruction, Voxelizer.TransformMeta>("add", handleAdd);
        taskRunner.addRunner<IVisibilityGridEntry, VoxelizeInstruction, Voxelizer.TransformMeta>("update", handleUpdate);
        taskRunner.addRunner<IVisibilityGridEntry>("remove", handleRemove);
        taskRunner.addRunnerTask<IntVector3>("updateVisibility", handleUpdateVisibility);
    }

    public event ScoreChangedHandler scoreChanged;
	
	public void add(IVisibilityGridEntry gridEntry)
	{
		var data = gridEntry.visibilityGridData;
		// Only entries that aren't in the grid yet can be added.
		if(data.status != VisibilityGridStatus.NONE)
		{
			Debug.LogWarning("Not adding object to visibility grid; object is in invalid state: " + data.status);
			return;
		}
		
		// Bookkeeping
		data.handle = retain(gridEntry);
		data.status = VisibilityGridStatus.UPDATING;
		gridEntry.visibilityGridData = data;

        // Only calculate voxels when needed
        var voxelizeInstruction = new VoxelizeInstruction();
        var transformMeta = new Voxelizer.TransformMeta();
        // Entries that still have cells from earlier are not voxelized again. The transform is
        // read now, when enqueued; the voxelizing itself runs later in the task runner.
        if(data.cells == null)
        {
            voxelizeInstruction = gridEntry.getVoxelizeInstruction();
            if(voxelizeInstruction.precalculated == null)
                transformMeta = Voxelizer.prepare( voxelizeInstruction.obj );
        }

        // Add the object to the grid
        taskRunner.enqueue<IVisibilityGridEntry, VoxelizeInstruction, Voxelizer.TransformMeta>("add", gridEntry, voxelizeInstruction, transformMeta);
    }
	
	public void update(IVisibilityGridEntry gridEntry)
	{
		var data = gridEntry.visibilityGridData;
		
		// An update that arrives while an add or update is still pending is dropped with a warning
		// rather than queued.
		if(data.status != VisibilityGridStatus.UP_TO_DATE)
		{
			Debug.LogWarning("Not updating object in visibility grid; object is in invalid state: " + data.status);
			return;
		}
		
		data.status = VisibilityGridStatus.UPDATING;
		gridEntry.visibilityGridData = data;

        var voxelizeInstruction = gridEntry.getVoxelizeInstruction();
        var transformMeta = Voxelizer.prepare(voxelizeInstruction.obj);

        taskRunner.enqueue<IVisibilityGridEntry, VoxelizeInstruction, Voxelizer.TransformMeta>("update", gridEntry, voxelizeInstruction, transformMeta);
    }
	
	public void remove(IVisibilityGridEntry gridEntry)
	{
		var data = gridEntry.visibilityGridData;
		
		// The handle is released at once, so getObject stops returning this entry right away. A
		// queued add or update then sees REMOVING and skips.
		if(data.status != VisibilityGridStatus.UP_TO_DATE && data.status != VisibilityGridStatus.UPDATING) return;
		
		data.status = VisibilityGridStatus.REMOVING;
		gridEntry.visibilityGridData = data;
		
		release(data.handle);

        taskRunner.enqueue<IVisibilityGridEntry>("remove", gridEntry);
    }

    public void addScoreChangedListener(VisibilityGridCell cell, ScoreChangedHandler handler)
    {
        VisibilityGridUnitCell unitCell = getCell(cell.position);
        if (unitCell == null) return;

        // Listeners are counted per unit cell and per sub-cell. The unit count decides when
        // tracking stops; the sub-cell count decides which sub-cells get visibility tests.
        unitCell.listeners++;
        if (unitCell.trackInfo == null)
        {
            // First listener of this unit cell: start tracking and calculate its score
            unitCell.createTrackInfo();
            unitCell.trackInfo[cell.cellIndex].scoreChanged += handler;
            unitCell.trackInfo[cell.cellIndex].listeners++;
            taskRunner.enqueue("updateVisibility", cell.position);
        }
        else
        {
            unitCell.trackInfo[cell.cellIndex].scoreChanged += handler;
            unitCell.trackInfo[cell.cellIndex].listeners++;

            // The score is already known, notify right away
            if (!unitCell.dirty) handler(cell);
        }
    }

    public void removeScoreChangedListener(VisibilityGridCell cell, ScoreChangedHandler handler)
    {
        VisibilityGridUnitCell unitCell = getCell(cell.position);
        if (unitCell?.trackInfo == null) return;

        unitCell.trackInfo[cell.cellIndex].scoreChanged -= handler;
        unitCell.trackInfo[cell.cellIndex].listeners--;

        // Stop tracking once nobody listens anymore
        if (--unitCell.listeners == 0) unitCell.trackInfo = null;
    }

    /**
   * Called when an entity is placed, modified, termintated, deleted, etc... Updates each entity within `DIRTY_MARK_DISTANCE`
   * of a given Bounds region.
   */
    public void markAreaDirty( int minX, int maxX, int minY, int maxY, int minZ, int maxZ )
    {
        // Nothing is marked while a game is loading or quitting.
        if( gameController.isLoadingGame || gameController.isQuittingGame ) return;
        
        for( IntVector3 cur = new IntVector3(minX, minY, minZ); cur.x <= maxX; cur.x++ ) 
        {
            for( cur.y = minY; cur.y <= maxY; cur.y++ )
            {
                for( cur.z = minZ; cur.z <= maxZ; cur.z++ )
                {
                    VisibilityGridUnitCell cell = getCell(cur);

                    // Don't try and recalculate cells that are already dirty
                    if( cell == null || cell.dirty ) continue;
                    cell.dirty = true;

                    // Only cells with listeners need their visibility recalculated.
                    if( cell.trackInfo == null ) continue;
                    taskRunner.enqueue("updateVisibility", cur);
                }
            }
        }
    }
	public void markAreaDirty( IntVector3 from, IntVector3 to )
	{
        int minX = Mathf.Min(from.x, to.x);
        int maxX = Mathf.Max(from.x, to.x);
        int minY = Mathf.Min(from.y, to.y);
        int maxY = Mathf.Max(from.y, to.y);
        int minZ = Mathf.Min(from.z, to.z);
        int maxZ = Mathf.Max(from.z, to.z);

        // Grows the box by DIRTY_MARK_DISTANCE unit cells on each side, clamped to the grid.
        // Example: x 3..5 becomes 0..13 on a grid at least 14 wide.
        minX = Mathf.Max(0, minX - DIRTY_MARK_DISTANCE);
        maxX = Mathf.Min(xSize - 1, maxX + DIRTY_MARK_DISTANCE);
        minY = Mathf.Max(0, minY - DIRTY_MARK_DISTANCE);
        maxY = Mathf.Min(ySize - 1, maxY + DIRTY_MARK_DISTANCE);
        minZ = Mathf.Max(0, minZ - DIRTY_MARK_DISTANCE);
        maxZ = Mathf.Min(zSize - 1, maxZ + DIRTY_MARK_DISTANCE);

		markAreaDirty(minX, maxX, minY, maxY, minZ, maxZ);
    }
    public void markAreaDirty( IntVector3 origin )
	{
        int minX = Mathf.Max(0, origin.x - DIRTY_MARK_DISTANCE);
        int maxX = Mathf.Min(xSize - 1, origin.x + DIRTY_MARK_DISTANCE);
        int minY = Mathf.Max(0, origin.y - DIRTY_MARK_DISTANCE);
        int maxY = Mathf.Min(ySize - 1, origin.y + DIRTY_MARK_DISTANCE);
        int minZ = Mathf.Max(0, origin.z - DIRTY_MARK_DISTANCE);
        int maxZ = Mathf.Min(zSize - 1, origin.z + DIRTY_MARK_DISTANCE);

		markAreaDirty(minX, maxX, minY, maxY, minZ, maxZ);
	}

    public void markAreaDirty( LandPatch[] dirtyPatchesArray )
    {
        if( dirtyPatchesArray == null || dirtyPatchesArray.Length == 0 )
            return;
        
        // Seeded from the first patch, so the box always contains it.
        IntVector3 from = (IntVector3)dirtyPatchesArray[0].CenterPosition,
                   to = (IntVector3)dirtyPatchesArray[0].CenterPosition;
        

        foreach( LandPatch dirtyPatch in dirtyPatchesArray)
        {
            from.x = Mathf.Min( dirtyPatch.x, from.x );
            to.x = Mathf.Max( dirtyPatch.x, to.x );
            IntVector3 center = (IntVector3)dirtyPatch.CenterPosition;
            from.y = Mathf.Min( center.y, from.y );
            to.y = Mathf.Max( center.y, to.y );
            from.z = Mathf.Min( center.z, from.z );
            to.z = Mathf.Max( center.z, to.z );
        }

		markAreaDirty(from, to);
    }

	private void handleRemove(IVisibilityGridEntry gridEntry)
	{
        VisibilityGridEntryData data = gridEntry.visibilityGridData;
		var cubes = data.cells;
		
		// Remove cells from grid
		if( cubes != null )
		{
			foreach( var cube in cubes )
			{
				VisibilityGridUnitCell unitCell = getCell( cube.position );
				if( unitCell == null ) continue;
				
				// The entry must be built with the same handle, flags and mask used when it was
				// added, otherwise the unit cell won't match it.
				unitCell.remove( new VisibilityGridCellEntry( data.handle, data.flags, cube.cell ) );
            }
		
			// Remove entity from octree
			for( int i = 0; i < cubes.Length; i++ )
            {
				// One Remove per cell, in step with the per-cell Add in handleAdd and
				// handleUpdate.
				octree.Remove(gridEntry);
            }
			
			// Mark dirty areas
			var grids = new HashSet<IntVector3>();
			for( int i = 0; i < cubes.Length; i++ )
			{
				VisibilityGridCell cube = cubes[i];
				if (!park.isValidPosition(cube.position)) continue;
				
				// Several sub-cells share one unit position, so each area is marked only once.
				if( ! grids.Contains( cube.position ) )
				{
					markAreaDirty( cube.position );
					grids.Add( cube.position );
				}
			}
		}
		
		// Default data means cells is null, so adding the entry again voxelizes it afresh.
		gridEntry.visibilityGridData = new VisibilityGridEntryData();
	}
	
	private void handleAdd(IVisibilityGridEntry gridEntry, VoxelizeInstruction instruction, Voxelizer.TransformMeta meta)
	{
		var data = gridEntry.visibilityGridData;
		
		// Skips entries removed while this add was waiting in the queue.
		if(data.status != VisibilityGridStatus.UPDATING) return;
		
		// Fill grid with visibility cells; used when placing an object
		if(data.cells == null)
		{
			// Cells kept from an earlier add are reused as they are.
			data.cells = instruction.precalculated != null ? instruction.precalculated : voxelize(instruction, meta);
        }

        // Add cells to grid
        var dirtyGrids = new HashSet<IntVector3>();
        for ( int i = 0; i < data.cells.Length; i++ )
        {
            VisibilityGridCell cube = data.cells[i];

            var unitCell = getCell( cube.position );
            if( unitCell == null ) continue;
            
            unitCell.add(new VisibilityGridCellEntry(data.handle, instruction.flags, cube.cell) );

            octree.Add(gridEntry, new Bounds(cube.origin, new Vector3( CELL_SIZE, CELL_SIZE, CELL_SIZE)) );

            // Mark as dirty
            if( !dirtyGrids.Contains(cube.position) )
            {
                markAreaDirty( cube.position );
                dirtyGrids.Add( cube.position );
            }
        }

        // Flags are stored so that a later remove or update builds entries equal to the ones added
        // here.
        data.flags = instruction.flags;
		data.status = VisibilityGridStatus.UP_TO_DATE;
		gridEntry.visibilityGridData = data;
	}
	
	private void handleUpdate(IVisibilityGridEntry gridEntry, VoxelizeInstruction instruction, Voxelizer.TransformMeta meta)
	{
		var data = gridEntry.visibilityGridData;
		
		// Don't try to handle updates on stale objects, or handle the same object twice (queue breach?)
		if(data.status != VisibilityGridStatus.UPDATING) return;
		
		// Unregister already registered cells
		if(data.cells != null)
		{
			foreach( var cube in data.cells )
			{
				VisibilityGridUnitCell unitCell = getCell( cube.position );
				if( unitCell == null ) continue;
				
				unitCell.remove( new VisibilityGridCellEntry( data.handle, data.flags, cube.cell ) );
			}
		
			// Remove entity from octree
			for( int i = 0; i < data.cells.Length; i++ )
				octree.Remove(gridEntry);
			
			// Mark as dirty
			var grids = new HashSet<IntVector3>();
			for( int i = 0; i < data.cells.Length; i++ )
			{
				VisibilityGridCell cube = data.cells[i];
				if (!park.isValidPosition(cube.position)) continue;
				
				if( ! grids.Contains( cube.position ) )
				{
					markAreaDirty( cube.position );
					grids.Add( cube.position );
				}
			}
		}
		
		// Add cells to grid
		data.cells = instruction.precalculated != null ? instruction.precalculated : voxelize(instruction, meta);
		
		var dirty = new HashSet<IntVector3>();
		for( int i = 0; i < data.cells.Length; i++ )
		{
			VisibilityGridCell cube = data.cells[i];
			
			var unitCell = getCell( cube.position );
            if( unitCell == null ) continue;
			
			unitCell.add( new VisibilityGridCellEntry( data.handle, instruction.flags, cube.cell ) );

            octree.Add(gridEntry, new Bounds(cube.origin, new Vector3( CELL_SIZE, CELL_SIZE, CELL_SIZE)) );
            if( !dirty.Contains(cube.position) )
			{
				markAreaDirty( cube.position );
				dirty.Add( cube.position );
			}
		}

		data.flags = instruction.flags;
		data.status = VisibilityGridStatus.UP_TO_DATE;
		gridEntry.visibilityGridData = data;
	}

    /**
     * Recalculates the list of visible objects for the given unit cell position. Should be called whenever the contents
     * of the park changes.
     */
    private async Task handleUpdateVisibility( IntVector3 originPosition )
    {
        // Add some delay to a single world visibility update when triggered while loading a game. We need to wait for
        // other objects to be loaded, otherwise those objects won't be affected by this update yet.
        if (gameController.isLoadingGame)
        {
            // Re-queued after the delay, because this run does nothing while loading.
            await Task.Delay(1);

            // Make sure this task gets executed again after a game load
            taskRunner.enqueue("updateVisibility", originPosition);
            return;
        }

        VisibilityGridUnitCell cell = getCell(originPosition);
        
        // cell cannot be looked up - no need to update anything
        if (cell == null) return;
        var origin = new VisibilityGridCell(originPosition, 0);
        VisibilityGridCellTrackingInfo[] trackInfos = cell.trackInfo;
        // Clean or untracked cells need no work. dirty is cleared before computing, so any change
        // marked after this point queues the cell again.
        if( !cell.dirty || (trackInfos == null)) return;
        cell.dirty = false;
        
        var handledObjectHandles = this.handledObjectHandles;
        var collidingObjects = this.collidingObjects;

        //calculate new visibleObjects list
        cell.visibleObjects.Clear();
        handledObjectHandles.Clear();
        collidingObjects.Clear();
        // All objects within VISION_DISTANCE of the unit cell's centre.
        octree.GetColliding(collidingObjects, (Vector3)originPosition + Vector3.one * 0.5f, VISION_DISTANCE);
        for( int c = 0; c < collidingObjects.Count; c++ )
        {
            // An object sits in the octree once per cell, so it is handled only once per handle.
            if( handledObjectHandles.Contains( collidingObjects[c].visibilityGridData.handle ) ) continue;
            handledObjectHandles.Add( collidingObjects[c].visibilityGridData.handle );

            var visibilityMask = (byte)0;
                // Walks the sub-cell bits from 128 down to 1. Only sub-cells that have listeners
                // are tested.
                origin.cell = 128;
                while (origin.cell != 0)
                {
                    if (trackInfos[origin.cellIndex]?.listeners > 0)
                    {
                        var position = origin.origin;
                        var collidingObject = collidingObjects[c];
                        for (int i = 0; i < collidingObject.visibilityGridData.cells.Length; i++)
                        {
                            if (isVisible(origin, position, collidingObject.visibilityGridData.cells[i])) {

                                // A negative-score object (for example a tree) counts as seen only
                                // if its cell holds no see-through object with a positive score.
                                // Otherwise that cell is skipped and the next cell of the object
                                // is tested.
                                if (collidingObject.getVisualScore().score < 0) { // We're dealing with an object that reduces visibiliy (like a tree)
                                    var collOtherObjCell = getCell(collidingObject.visibilityGridData.cells[i].position);
                                    if (collOtherObjCell != null) {
                                        var visObjs = collOtherObjCell.contents;
                                        var foundVisibleObject = false;
                                        for (var j = 0; j < visObjs.Count; j++)
                                        {
                                            var visObj = visObjs[j];
                                            if ((visObj.cells & collidingObject.visibilityGridData.cells[i].cell) == 0) continue;
                                            var others = getObject(visObj);
                                            if (others != null)
                                            {
                                                if ((others.visibilityGridData.flags & ObjectFlags.GRID_HAS_INNERVIEW) == ObjectFlags.GRID_HAS_INNERVIEW) // If other object is seethrough...
                                                {
                                                    if (others.getVisualScore().score > 0)
                                                    { // ...and has a positive visual score, it stays visible
                                                        foundVisibleObject = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        if (foundVisibleObject) continue;
                                    }
                                }

                                // One visible cell is enough for this sub-cell.
                                visibilityMask |= origin.cell;
                                break;
                            }
                        }
                    }
                    origin.cell >>= 1;
                }
            // Each entry holds the mask of sub-cells from which the object can be seen.
            if (visibilityMask != 0) cell.visibleObjects.Add(new VisibilityGridCellEntry(collidingObjects[c].visibilityGridData.handle, collidingObjects[c].visibilityGridData.flags, visibilityMask));
        }

        calculateScore(originPosition, cell);
        origin.cell = 128;
        while(origin.cell != 0)
        {
            // Every sub-cell is notified, changed or not.
            trackInfos[origin.cellIndex].OnScoreChanged(origin);
            if (scoreChanged != null) scoreChanged(origin);
            origin.cell >>= 1;
        }
    }
	
    private VisibilityGridCell[] voxelize(VoxelizeInstruction instruction, Voxelizer.TransformMeta meta)
	{
		voxels.Clear();
		Voxelizer.voxelize(meta, instruction.localToWorldMatrix, voxels);
		
		var cellsInPark = new VisibilityGridCell[voxels.Count];
		int outOfPark = 0;
		int index = 0;
		// Valid cells are written first, so the leading count - outOfPark slots hold all of them.
		foreach(var voxel in voxels)
		{
			// Some objects can have meshes that fall outside the park. Or we've encountered a floating point
			// rounding error (e.g. 5.99999 is floored to 5). Just ignore those.
			if(park.isValidPosition(voxel)) cellsInPark[index++] = new VisibilityGridCell(voxel);
			else outOfPark += 1;
		}
		
		// Trim the out of park volumes from the list.
		if(outOfPark > 0)
		{
			VisibilityGridCell[] trimmed = cellsInPark;
			// Example: 10 voxels with 2 outside give 8 cells. If all fall outside, the result is
			// empty and the copy is skipped.
			cellsInPark = new VisibilityGridCell[trimmed.Length - outOfPark];
			if(outOfPark < trimmed.Length)
				Array.Copy(trimmed, cellsInPark, trimmed.Length - outOfPark);
		}
		return cellsInPark;
	}
	
	public VisibilityGridHitInfo castRay(Vector3 from, Vector3 to)
	{
		// Work in voxel coordinates (two voxels per unit)
		from *= 2f;
		to *= 2f;
		
		// Direction, current voxel and step per component
		Vector3 raycastDir = to - from;
		// Truncation toward zero matches floor only for non-negative coordinates.
		Vector3 raycastVoxel = new Vector3((int)from.x, (int)from.y, (int)from.z);
		Vector3 raycastStep = new Vector3(Mathf.Sign(raycastDir.x), Mathf.Sign(raycastDir.y), Mathf.Sign(raycastDir.z));
		Vector3 raycastMax = default(Vector3);
		Vector3 raycastDelta = default(Vector3);
		
		// Delta (how much each step changes t, per component) and the initial t per component
		raycastDelta.x = raycastDir.x != 0 ? Mathf.Min(raycastStep.x / raycastDir.x, float.MaxValue) : float.MaxValue;
		// t runs from 0 at from to 1 at to. Delta is the t per voxel step and max is the t of the
		// first boundary. Example: from.x 1.2, dir.x 4 give delta 0.25 and max 0.25*0.8 = 0.2.
		raycastMax.x = raycastStep.x > 0 ? raycastDelta.x * (1f - from.x + Mathf.Floor(from.x)) : raycastDelta.x * (from.x - Mathf.Floor(from.x));
		raycastDelta.y = raycastDir.y != 0 ? Mathf.Min(raycastStep.y / raycastDir.y, float.MaxValue) : float.MaxValue;
		raycastMax.y = raycastStep.y > 0 ? raycastDelta.y * (1f - from.y + Mathf.Floor(from.y)) : raycastDelta.y * (from.y - Mathf.Floor(from.y));
		raycastDelta.z = raycastDir.z != 0 ? Mathf.Min(raycastStep.z / raycastDir.z, float.MaxValue) : float.MaxValue;
		raycastMax.z = raycastStep.z > 0 ? raycastDelta.z * (1f - from.z + Mathf.Floor(from.z)) : raycastDelta.z * (from.z - Mathf.Floor(from.z));
		
		// The loop steps before it checks, so the start voxel itself is never tested for a hit.
		while(true)
		{
			// Traverse the next voxel (the smallest step necessary).
			if(raycastMax.x < raycastMax.y)
			{
				if(raycastMax.x < raycastMax.z)
                {
                    raycastVoxel.x += raycastStep.x;
                    raycastMax.x += raycastDelta.x;
				}
				else
                {
                    raycastVoxel.z += raycastStep.z;
                    raycastMax.z += raycastDelta.z;
				}
			}
			else if(raycastMax.y < raycastMax.z )
			{
                raycastVoxel.y += raycastStep.y;
                raycastMax.y += raycastDelta.y;
			}
			else
			{
				raycastVoxel.z += raycastStep.z;
                raycastMax.z += raycastDelta.z;
			}
			
			// A seemingly convoluted check (to see if t > 1) because raycastMax could be infinity - we don't want to compare with max here
			if( (raycastMax.x > 1f) && (raycastMax.y > 1f) && (raycastMax.z > 1f ) )
				break;
			
			// Back to world units. A hit is anything below the terrain height or a fully opaque
			// sub-cell.
			var cc = raycastVoxel * 0.5f;
			var currentRaycastHit = new VisibilityGridCell(cc);
			// Check ground collision first
			var height = park.getHeightAt(currentRaycastHit.origin);
			if(cc.y < height || isFilled(currentRaycastHit))
			{
				return new VisibilityGridHitInfo(currentRaycastHit);
			}
		}
		
		// Reached only after passing the end point without a hit.
		return new VisibilityGridHitInfo();
	}
	
	private void release(uint handle)
	{
		// Only the lookup is dropped. Cell entries still carrying this handle are removed lazily
		// by getVisibleObjects.
		entries.Remove(handle);
	}
	
	private uint retain(IVisibilityGridEntry gridEntry)
	{
		var i = nextHandle++;
		
		if(reusingIds)
		{
			int tries = 0;
			while(entries.ContainsKey(i))
			{
				i++;
				tries++;
				
				if(i >= OBJECTS_LIMIT) i = 0;
				if (tries >= OBJECTS_LIMIT)
				{
					Debug.LogError("The visibility grid is full!");
					return 0;
				}
			}
		}
		else if(nextHandle >= OBJECTS_LIMIT)
		{
			reusingIds = true; // next time round, try replacing higher numbered object handles with lower ones
			return retain(gridEntry);
		}
		
		entries[i] = gridEntry;
		
		return i;
	}
	
	public VisibilityGridUnitCell getCell(IntVector3 position)
	{
		return park.isValidPosition(position) ? cells[position.x, position.y, position.z] : null;
	}
	
	public IVisibilityGridEntry getObject(VisibilityGridCellEntry entry)
	{
		IVisibilityGridEntry gridEntry;
		entries.TryGetValue( entry.objectId, out gridEntry );
		return gridEntry;
	}
	
	public List<IVisibilityGridEntry> getVisibleObjects(VisibilityGridCell position)
	{
		var tmp = new List<IVisibilityGridEntry>();
		getVisibleObjects(position, tmp);
		return tmp;
	}
	
	public void getVisibleObjects(VisibilityGridCell position, List<IVisibilityGridEntry> result)
	{
		result.Clear();
		
		if(!park.isValidPosition(position.position)) return;
		
		var unitCell = getCell( position.position );

        // Can't collide with objects if cell couldn't be found (shouldn't normally happen)
        if (unitCell?.visibleObjects == null) return;
		
		for(int i = 0; i < unitCell.visibleObjects.Count; i ++)
		{
			// Check if this particular sub-cell overlaps, if not, ignore the object
			if((unitCell.visibleObjects[i].cells & position.cell) != position.cell) continue;
			
			var visibleObject = getObject(unitCell.visibleObjects[i]);
			
			// This object has been destroyed, but the entry in the cells list hasn't been synced yet; drop it here.
			if(visibleObject != null)
                result.Add(visibleObject);
            else
                unitCell.visibleObjects.RemoveAt(i--);
		}
	}
    
    public bool isFilled(VisibilityGridCell cell)
	{
		if(!park.isValidPosition(cell.position)) return false;
		
		var unitCell = getCell( cell.position );
        return unitCell != null && (unitCell.opaqueCells & cell.cell) == cell.cell;
    }

    public float getScore(params Vector3[] positions)
    {
        // Averages over positions inside the park. An untracked cell adds 0 but still counts, so
        // scores of 0.5 and untracked give 0.25.
        if(positions == null || positions.Length == 0) return 0;

        float value = 0;
        var count = 0;
        for(int i = 0; i < positions.Length; ++i)
        {
            var pos = new VisibilityGridCell(positions[i]);
            var cell = getCell(pos.position);
            if(cell == null) continue;
            count++;
            value += cell.trackInfo?[pos.cellIndex]?.score ?? 0;
        }

        return count == 0 ? 0 : value / count;

    }

    public float getScore(IEnumerable<VisibilityGridCell> cells)
    {
        if (cells == null) return 0;
        // Locks the caller's collection, so a caller that fills it under the same lock isn't
        // enumerated mid-change.
        lock (cells)
        {
            var count = 0;
            var value = 0f;
            foreach (var pos in cells)
            {
                var cell = getCell(pos.position);
                if (cell == null) continue;
                value += cell?.trackInfo?[pos.cellIndex]?.score ?? 0;
                count++;
            }

            return count == 0 ? 0 : value / count;
        }
    }

    /* Checks whether the target cell can be seen from the given cell. */
    private bool isVisible(VisibilityGridCell cell, Vector3 cellOrigin, VisibilityGridCell target)
	{
        // Detect if there are any object between the target and our position
        VisibilityGridHitInfo hit = castRay(cellOrigin, target.origin);
        // Visible if nothing is in the way or the first hit is the own cell or the target cell
        // itself.
        return !hit.hit || hit.position == cell || hit.position == target;
	}

    /* Calculates the visual score of every sub-cell, clamped between -1 and 1. */
	private void calculateScore(IntVector3 position, VisibilityGridUnitCell unitCell)
	{
		VisibilityGridCellTrackingInfo[] trackInfos = unitCell.trackInfo; // the main thread drops it when its last listener goes
		// Scores are only kept for tracked cells.
		if(trackInfos == null) return;
		var visualInfo = new Dictionary<string, VisualScoreInfo>();

        // Tracking Visual Score
		var visibleObjects = new List<IVisibilityGridEntry>();

        float sum = 0;
		// Calculate for each subcell individually
		for (int i = 0; i < 8; ++i)
		{
			var cell = new VisibilityGridCell(position, (byte)(1 << i));
            getVisibleObjects(cell, visibleObjects);
            sum = 0;

			// calculate whether the cell can be seen at all
			// calculate how the cell can be seen
			visualInfo.Clear();
            foreach (var visibleObject in visibleObjects)
            {
                var vScore = visibleObject.getVisualScore();
                if (vScore.type == null)
                    sum += vScore.score;
                else
                {
                    VisualScoreInfo info;
                    // The first object of a type counts in full and brings its maxCount. Each
                    // later one counts in full while maxCount ≥ 1; a fractional rest counts in
                    // part; after that the type adds nothing. Example: maxCount 1.5 and scores of
                    // 0.2 give 0.2 + 0.2 + 0.1 and then nothing.
                    if (visualInfo.TryGetValue(vScore.type, out info))
                    {
                        if (info.maxCount >= 1)
                        {
                            info.score += vScore.score;
                            info.maxCount--;
                            visualInfo[vScore.type] = info;
                        }
                        else if (info.maxCount > 0)
                        {
                            info.score += vScore.score * info.maxCount;
                            info.maxCount = 0;
                            visualInfo[vScore.type] = info;
                        }
                        // NOTE: else drop this vScore since it has maxed out
                    }
                    else
                    {
                        visualInfo[vScore.type] = vScore;
                    }
                }
            }

            foreach (var type in visualInfo.Values)
            {
                sum += type.score;
            }

			// calculate whether and how the cell is decorated by nearby objects
			visualInfo.Clear();
            collidingObjects.Clear();
            // Positive-scored objects within AREA_OF_INFLUENCE_DISTANCE decorate the sub-cell at
            // half their score, with the same cap per type.
            octree.GetColliding(collidingObjects, cell.origin, AREA_OF_INFLUENCE_DISTANCE);
            foreach (var decoration in collidingObjects)
            {
                var vScore = decoration.getVisualScore();
                if (vScore.score <= 0) continue;
                if (vScore.type == null)
                    sum += vScore.score / 2;
                else
                {
                    VisualScoreInfo info;
                    if (visualInfo.TryGetValue(vScore.type, out info))
                    {
                        if (info.maxCount >= 1)
                        {
                            info.score += vScore.score;
                            info.maxCount--;
                            visualInfo[vScore.type] = info;
                        }
                        else if (info.maxCount > 0)
                        {
                            info.score += vScore.score * info.maxCount;
                            info.maxCount = 0;
                            visualInfo[vScore.type] = info;
                        }
                        // NOTE: else drop this vScore since it has maxed out
                    }
                    else
                    {
                        visualInfo[vScore.type] = vScore;
                    }
                }
            }

            foreach (var decoration in visualInfo.Values)
            {
                sum += decoration.score / 2;
            }

            // Each sub-cell ends in -1..1, however many objects add to it.
            trackInfos[i].score = Mathf.Clamp(sum, -1, 1);
        }
	}

    public bool hasSolidCover(TileVector3 tile, int checkHeight = 15, float startOffset = 1)
    {
        const byte noSolidCover = 0;
        const byte hasSolidCover = 51; // 00110011 base 2

        // If the start offset lies in the upper half of a unit cell, only its upper sub-cells count
        byte lookupCell = noSolidCover;
        float offset = tile.y + startOffset;
        // When the start falls in a cell's upper half, only that cell's upper bits (204) count,
        // shifted down by two onto the positions of the lower bits (51).
        if (offset - (int)offset >= 0.5f)
        {
            var cell = getCell(new IntVector3(tile.x, (int)offset, tile.z));
            lookupCell = cell == null
                ? noSolidCover : (byte)((cell.solidCells & (byte)204) >> 2);
        }

        // Stops once full cover is found, at the top of the grid, or checkHeight above the tile.
        // Example: tile.y 2 with the defaults checks heights 3..16.
        for (int height = (int)offset; height < ySize && lookupCell != hasSolidCover && height < (int)tile.y + checkHeight; height++)
        {
            var cell = getCell( new IntVector3( ( int ) tile.x, height, ( int ) tile.z ) );

            // Match up solid cells with (Bot + 1/2 Bot) OR (Top + 1/2 Top)
            lookupCell |= (cell == null) ? noSolidCover : (byte)(cell.solidCells & (byte)51 | (cell.solidCells & (byte)204) >> 2);
        }

        return lookupCell == hasSolidCover;
    }

}
