/*
 * Keeps a queue tile linked to at most two neighbouring blocks through connection1 and
 * connection2, forming chains that lead to a ride entrance. New tiles and neighbour changes run
 * connectWithNeighbours, which ranks side neighbours and hands them to connectWith; that fills the
 * slots, links the other queue back and passes the entrance reference along the chain through
 * connectToEntrance. The tile linked directly to the entrance then walks the chain with
 * updateDistanceToEntrance, numbering each tile and listing it in the entrance's
 * pathToAttractionTiles. spawnQueueSign reruns on every connectivity change, adding, moving or
 * removing the automatic sign on the end tile.
 */
using System.Collections.Generic;
using UnityEngine;

public class Queue : Path, PathToAttraction
{
	[SerializedReference] public Block connection1 = null; //do not use manually! use accessor methods
	[SerializedReference] public Block connection2 = null; //do not use manually! use accessor methods
	[SerializedReference] public Entrance entrance = null;
	/// <summary>
	/// Not saved; while true, connectWithNeighbours returns at once and the tile makes no links on
	/// its own.
	/// </summary>
	[System.NonSerialized] public bool dontConnect = false;

	//params
	protected const float maxCenterDist = 0.1f;

	//spawned
	private PathTextSign queueSign = null;
	
	/// <summary>
	/// 0 on the tile linked to the entrance, one more for each tile further out; tiles never
	/// reached by the walk also keep 0.
	/// </summary>
	public int distanceToEntrance { get; private set; } = 0;
	public bool isEndOfQueue { get; private set; } = false;

	#region game loop methods
	public override void eventStart()
	{
		base.eventStart();
		spawnQueueSign();
	}

	public override void Initialize()
	{
		base.Initialize();
		// Loaded tiles already carry their connections, so only the distances along the chain are
		// rebuilt.
		if (!isDeserialized)
		{
			connectWithNeighbours();
		}
		else
		{
			triggerDistanceToEntranceCalculation();
		}
	}

	protected void connectWithNeighbours()
	{
		if (dontConnect)
			return;
		// The comparer sorts descending and never returns 0, so equal priorities do not make
		// SortedList.Add throw on a duplicate key, and iteration connects the highest priority
		// first; keys are only iterated, never looked up.
		SortedList<int, Block> sort = new SortedList<int, Block>(new QueueConnectionOrderComparer<int>());
		foreach (BlockNeighbour neighbour in getAdjacent())
		{
			// Only neighbours whose side bit lies in the low four bits are candidates; any bit in
			// 0xF0 skips the neighbour.
			if ((neighbour.sideBit & 0xF0) != 0)
			{
				continue;
			}

			Block block = neighbour.block;
			// Example: an entrance scores 10, a queue with a free slot 2, a full queue 1 and any
			// other block 0, so the entrance claims a slot first.
			int priority = 0;
			if (block is Entrance)
			{
				priority += 10;
			}
			else if (block is Queue queue)
			{
				priority++;
				if (queue.connection1 == null || queue.connection2 == null)
				{
					priority++;
				}
			}

			sort.Add(priority, block);
		}

		foreach (KeyValuePair<int, Block> pair in sort)
		{
			connectWith(pair.Value);
		}
	}

	public override void onNeighbouringBlockChanged(Block changedBlock, bool removed)
	{
		base.onNeighbouringBlockChanged(changedBlock, removed);
		// A freed slot is refilled by rescanning. Added queues are not linked here: a new queue
		// runs connectWithNeighbours in its own Initialize, and connectWith links back.
		if (removed)
		{
			removeConnection(changedBlock);
			connectWithNeighbours();
		}
		else if (!(changedBlock is Queue))
		{
			connectWith(changedBlock);
		}
	}

	protected override void onConnectivityChanged()
	{
		base.onConnectivityChanged();
		// Links that movement no longer allows are dropped before the sign is refreshed, because
		// the sign position depends on the remaining links.
		if (connection1 != null && !canMoveBetweenThisAnd(connection1))
		{
			connection1 = null;
		}
		if (connection2 != null && !canMoveBetweenThisAnd(connection2))
		{
			connection2 = null;
		}

		spawnQueueSign();
	}

	public override void recalculateConnections()
	{
		base.recalculateConnections();

		connectWithNeighbours();
	}

	protected override bool hasOpenSlotForConnectingWith(Block otherBlock, Vector3 forward)
	{
		if (connection1 == otherBlock ||
		    connection2 == otherBlock) // already a valid choice, no need to run validity checks
		{
			return true;
		}
		if (connection1 is PathToAttraction &&
		    connection2 is PathToAttraction) // both connections are used by paths --> no room
		{
			return false;
		}

		if (otherBlock is Queue other)
		{
			// Two queues already tied to different entrances may never join.
			if (entrance != null && other.entrance != null && entrance != other.entrance)
			{
				return false;
			}
		}

		if (otherBlock is Entrance && entrance != null && entrance != otherBlock)
		{
			return false;
		}
		
		return base.hasOpenSlotForConnectingWith(otherBlock, forward);
	}

	public void connectWith(Block block)
	{
		// Blocks that are already linked, blocks that are not paths, and employee paths are
		// ignored. The same high side-bit rule as connectWithNeighbours applies below.
		if (connection1 == block || connection2 == block ||
		    !(block is Path || block is PathToAttraction) ||
		    block is EmployeePath)
			return;

		if ((getAdjacentSideBit(block) & 0xF0) != 0)
		{
		    return;
		}

		if (!openConnectionSlotsExistBetweenThisAnd(block))
		{
			return;
		}

		if (!canMoveBetweenThisAnd(block))
		{
			return;
		}

		// When both slots are taken, only a PathToAttraction can still get in: it replaces
		// connection1 if that slot holds something else, otherwise it replaces connection2.
		if (connection1 == null)
		{
			connection1 = block;
		}
		else if (connection2 == null)
		{
			connection2 = block;
		}
		else if (block is PathToAttraction)
		{
			if (!(connection1 is PathToAttraction)) //path always has precedence against ride
			{
				connection1 = block;
			}
			else
			{
				connection2 = block;
			}
		}
		else
			return;

		// The reciprocal call on the other queue ends after one round, because its call back into
		// this tile hits the first guard: the other queue is already in a slot. connectToEntrance
		// ignores a null entrance when not removing, so linking to a queue without an entrance
		// keeps this tile's own.
		if (block is Queue otherQueue)
		{
			connectToEntrance(otherQueue.entrance, false);
			otherQueue.connectWith(this);
		}
		else if (block is Entrance)
		{
			connectToEntrance(block as Entrance, false);
		}

		informNeighboursAboutChange();
		onConnectivityChanged();
		// Distances are renumbered from the first queue the entrance is connected to, since only
		// that tile can start the walk.
		if (entrance != null)
		{
			foreach (var neighbour in entrance.getConnected())
			{
				if (neighbour.block is Queue)
				{
					(neighbour.block as Queue).triggerDistanceToEntranceCalculation();
					break;
				}
			}
		}

		// Decorators are spawned through DelayedExecution, not within this call.
		DelayedExecution.add(this.gameObject, spawnDecorators);
	}

	private void spawnQueueSign()
	{
		// Reset first; it stays true only if the branch below places a sign.
		isEndOfQueue = false;

		// Links to PathToAttraction blocks, such as other queues, do not count. So the end tile is
		// one with an entrance that also touches some other kind of block.
		bool hasConnection1 = connection1 != null && !(connection1 is PathToAttraction);
		bool hasConnection2 = connection2 != null && !(connection2 is PathToAttraction);
		
		//queue is end of queue if it is connected to an entrance and has at least one other connection
		if (entrance != null && entrance.attraction != null)
		{
			if (hasConnection1 || hasConnection2)
			{
				isEndOfQueue = true;
				bool queueSignAdded = false;
				// An existing PathTextSign attachment is reused before a new one is instantiated.
				if (queueSign == null)
				{
					//use existing queue sign, if exists
					foreach (var attachment in attachments)
					{
						if (attachment is PathTextSign)
						{
							queueSign = attachment as PathTextSign;
							break;
						}
					}

					if (queueSign == null)
					{
						PathTextSign prefab = ScriptableSingleton<AssetManager>.Instance.defaultQueueSignGO;
						if (pathStyle.defaultQueueSignGO != null)
							prefab = pathStyle.defaultQueueSignGO;

						queueSign = Object.Instantiate(prefab);

						// The generated sign is not refunded, not saved and cannot be destroyed by
						// the player, so it is rebuilt by this method instead.
						queueSign.canBeRefunded = false;
						queueSign.dontSerialize = true;
						queueSign.isPreview = isPreview;
						queueSign.setCanBeDestroyedByPlayer(false); //path sign cannot be destroyed by player
						queueSignAdded = true;
					}
				}

				var controller = queueSign.GetComponent<QueueSignController>();
				if (controller == null)
				{
					controller = queueSign.gameObject.AddComponent<QueueSignController>();
				}

				controller.setAttraction(entrance.attraction);

				// Example: a counting neighbour one unit along +x gives dir (1,0,0), so the sign
				// faces it and sits half a unit from the centre on that side, at the path's top
				// height.
				Vector3 dir = (hasConnection1 ? connection1.centerPosition : connection2.centerPosition) - centerPosition;
				dir.y = 0;
				dir.Normalize();
				Vector3 position = centerPosition + dir / 2; //mount the sign to the side of the path
				position.y = getTopSideY(position);
				queueSign.transform.forward = dir;
				// Only a freshly instantiated sign is attached and initialised; a reused one is
				// already an attachment of this path.
				if (queueSignAdded)
				{
					queueSign.attachToPath(this);
					queueSign.Initialize();
				}

				queueSign.transform.position = position;
				updateQueueSignColor();
				return;
			}
		}

		// Tiles that are not the end of the queue lose any sign they hold.
		if (queueSign != null)
		{
			queueSign.Kill();
			queueSign = null;
		}
	}

	public override void addAttachment(PathAttachment attachment)
	{
		base.addAttachment(attachment);
		// A sign the player can destroy is a user sign. Clearing queueSign makes spawnQueueSign
		// search the attachments again and fit the queue controller to the first PathTextSign it
		// finds.
		if (attachment is PathTextSign && isEndOfQueue)
		{
			if (attachment.canBeDestroyedByPlayer())
			{
				//respawn the queue text and delete the user defined sign
				queueSign = null;
				spawnQueueSign();
			}
		}
	}

	public override void onAttachmentRemoved(PathAttachment attachment)
	{
		base.onAttachmentRemoved(attachment);
		if (queueSign == attachment)
		{
			if (attachment.canBeDestroyedByPlayer())
			{
				//respawn the queue text because the sign was destroyed
				queueSign = null;
				spawnQueueSign();
			}
		}
	}

	protected override PathTileMapper getTileMapper()
	{
		return ScriptableSingleton<AssetManager>.Instance.queueTileMapper;
	}

	void updateQueueSignColor()
	{
		CustomColors signColors = queueSign.GetComponent<CustomColors>();
		CustomColors pathColors = GetComponent<CustomColors>();
		if (signColors != null && pathColors != null)
		{
			signColors.setColors(pathColors.getColors());
		}
	}

	/// <summary>
	/// Only the tile linked directly to the entrance may start the walk; every other caller returns
	/// here. Example: entrance–A–B–C gives A 0, B 1, C 2, with the list holding A, B, C.
	/// </summary>
	private void triggerDistanceToEntranceCalculation()
	{
		if (entrance == null)
			return;
		if (connection1 != entrance && connection2 != entrance)
			return;

		distanceToEntrance = 0;
		// The list is rebuilt from scratch on every walk, so tiles dropped from the chain do not
		// linger in it.
		entrance.resetPathToAttractionTilesList();
		entrance.pathToAttractionTiles.Add(this);
		if (!(connection1 is Queue) && !(connection2 is Queue))
		{
			return;
		}

		//tell everyone that they are not end of queue tiles
		if (connection1 == entrance)
			(connection2 as Queue).updateDistanceToEntrance(this);
		else
			(connection1 as Queue).updateDistanceToEntrance(this);
	}

	private void updateDistanceToEntrance(Queue previousQueue)
	{
		if (entrance == null)
			return;
		// Reaching a tile already in the list means the chain loops back, and the walk stops
		// instead of recursing forever.
		if (entrance.pathToAttractionTiles.Contains(this))
		{
			Debug.LogWarning("Cycle detected wile trying to update distance to entrance. Aborting.");
			return;
		}
		if (previousQueue != connection1 && previousQueue != connection2)
		{
			Debug.LogWarning("updateDistanceToEntrance() called from a queue this tile is not connected with!");
			return;
		}
		entrance.pathToAttractionTiles.Add(this);
		
		distanceToEntrance = previousQueue.distanceToEntrance + 1;
		// Continues through whichever slot is not the tile the walk came from.
		Block next = connection1;
		if (connection1 == previousQueue)
		{
			next = connection2;
		}

		if (next is Queue)
		{
			(next as Queue).updateDistanceToEntrance(this);
		}
	}

	protected override void onCustomColorsChanged()
	{
		base.onCustomColorsChanged();

		if (queueSign != null)
		{
			updateQueueSignColor();
		}
	}
	#endregion

	#region helper methods

	/// <summary>
	/// Connect or disconnect from Entrance.
	/// </summary>
	/// <param name="entrance"></param>
	/// <param name="removal"></param>
	public void connectToEntrance(Entrance entrance, bool removal)
	{
		// A null entrance is accepted only for removal. Returning when the entrance is unchanged
		// ends the spread: when the neighbour's recursive call comes back to a tile already
		// updated, that tile returns here.
		if ((entrance == null && !removal) || this.entrance == entrance)
			return;

		this.entrance = entrance;
		spawnQueueSign();
		if (connection1 != null && connection1 is Queue)
		{
			(connection1 as Queue).connectToEntrance(entrance, removal);
		}

		if (connection2 != null && connection2 is Queue)
		{
			(connection2 as Queue).connectToEntrance(entrance, removal);
		}

		// Distances are recomputed only after the whole chain reachable from this tile carries the
		// new entrance.
		triggerDistanceToEntranceCalculation();
	}

	#endregion

	#region overrides

	// spawns handrails at the correct location around the tile
	protected override bool needsHandrailAt(int dx, int dz, int side)
	{
		Block block = blockData.getBlock(centerPosition, dx, 0, dz);
		// A handrail goes on a side whose neighbour is missing or not connected to this tile,
		// unless a wall replaces it there.
		bool needsHandrail = block == null || !block.isConnectedTo(this);
		if (needsHandrail && this.isHandrailReplacedByWall(side)) {
		    return false;
		}
		return needsHandrail;
	}
	
	// make the queue walkable only around the center of the tile
	public override Vector3 makeValidWalkToPosition(Vector3 walkFrom, Vector3 walkTo)
	{
		//limit the guests to the center of the tile
		Vector3 diff = walkTo - centerPosition;
		// Each axis is clamped to within maxCenterDist of the centre. Example: diff.x = 0.3 adds
		// 0.1 − 0.3 = −0.2, leaving walkTo 0.1 from the centre.
		if (diff.x < -maxCenterDist) {
			walkTo.x += -maxCenterDist - diff.x;
		} else if (diff.x > maxCenterDist) {
			walkTo.x += maxCenterDist - diff.x;
		}
		if (diff.z < -maxCenterDist) {
			walkTo.z += -maxCenterDist - diff.z;
		} else if (diff.z > maxCenterDist) {
			walkTo.z += maxCenterDist - diff.z;
		}

		return base.makeValidWalkToPosition(walkFrom, walkTo);
	}
	
	public override float getMinWalkRange()
	{
		return 0.4f;
	}
	
	public override float getMaxWalkRange ()
	{
		return 0.6f;
	}
	#endregion

	#region util methods
	
	public bool isFull()
	{
		// Only the end tile can be full. It is full with more than 3 people if the last queueing
		// person moves slower than 0.1 (squared speed under 0.01), or with more than 5 people
		// regardless.
		if(!isEndOfQueue)
			return false;

		StationController stationController = getStationController();
		if (stationController == null)
			return false;
		if (PeopleOnBlock > 3 && stationController.queueingPeople.Count > 0)
		{
			if (stationController.queueingPeople[stationController.queueingPeople.Count - 1].velocity.sqrMagnitude < 0.01f || PeopleOnBlock > 5)
			{
				return true;
			}
		}

		return false;
	}

	public void removeConnection(Block other)
	{
		// Losing the entrance link clears the entrance along the whole chain reachable from this
		// tile before the slot is emptied.
		if(connection1 == other || connection2 == other)
		{
			if(other is Entrance)
			{
				connectToEntrance(null, true);
			}
		}
		if(connection1 == other)
		{
			connection1 = null;
		}
		else if(connection2 == other)
		{
			connection2 = null;
		}
		
		spawnHandrails();
		spawnCorrectTile();
	}

	public override PathStyleContainer getPathStyleContainer()
	{
		return ScriptableSingleton<AssetManager>.Instance.queueStyles;
	}

	protected override bool canConnectWith(Block otherBlock, Vector3 forward)
	{
		if (otherBlock is EmployeePath)
			return false;
		if (otherBlock is Exit)
			return false;
		// A queue moves guests only between its two recorded connections, even if other neighbours
		// touch it.
		if (otherBlock != connection1 && otherBlock != connection2)
			return false;

	    return base.canConnectWith(otherBlock, forward);
	}

	public override List<PathAttachmentPoint> getAttachmentPoints(PathAttachment forPathAttachment)
	{
		if (!forPathAttachment.canBuildOnQueues)
		{
			return new List<PathAttachmentPoint>();
		}

		return base.getAttachmentPoints(forPathAttachment);
    }
	
	/// <summary>
	/// Neighbours are compared by their distances, so a tile whose chain was never numbered, with
	/// all distances at 0, returns null.
	/// </summary>
	public Queue getNextQueueTowardsEntrance()
	{
		Queue q1 = connection1 as Queue;
		Queue q2 = connection2 as Queue;
		if (q1 != null && q1.distanceToEntrance < distanceToEntrance)
		{
			return q1;
		}

		if (q2 != null && q2.distanceToEntrance < distanceToEntrance)
		{
			return q2;
		}

		return null;
	}
	
	protected override void onKill()
	{
		Block b1 = connection1;
		Block b2 = connection2;

		// Slots are cleared before the spread. A farther queue's connectToEntrance(null) that
		// reaches back into this tile then finds no links to follow, so the part of the chain
		// nearer the entrance keeps its entrance.
		connection1 = null;
		connection2 = null;
		//tell forgotten part of queue that there is no connection to an entrance anymore
		if (b1 is Queue queue1)
		{
			if (queue1.distanceToEntrance > this.distanceToEntrance)
			{
				queue1.connectToEntrance(null, true);
			}
		}
		if (b2 is Queue queue2)
		{
			if (queue2.distanceToEntrance > this.distanceToEntrance)
			{
				queue2.connectToEntrance(null, true);
			}
		}

		base.onKill();
	}

	public override void onOpenInfoWindow()
	{
		base.onOpenInfoWindow();
		if (entrance != null)
		{
			entrance.onOpenInfoWindow();
		}
	}
	
	public StationController getStationController()
	{
		if (entrance == null)
			return null;
		return entrance.getStationController();
	}
	#endregion

	#region serialization

	public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        // For saves at version 4 or lower, the entrance is restored after loading from whichever
        // slot holds an Entrance.
        if (context.header.savegameVersion <= 4)
        {
            //stuff got deserialized before entrance
            Deserializer.Instance.addAfterDeserializationHandler(() =>
            {
                if (connection1 is Entrance)
                {
                    connectToEntrance(connection1 as Entrance, false);
                }
                else if (connection2 is Entrance)
                {
                    connectToEntrance(connection2 as Entrance, false);
                }
            });
        }

        if (context.header.savegameVersion < 40 && this.pathStyleID == "queue3" && customColors != null)
        {
            Deserializer.Instance.addAfterDeserializationHandler(() => { customColors.setColor(new Color(185 / 255.0f, 134 / 255.0f, 81 / 255.0f), 1); });
        }
	}
	#endregion

	#region debug

	public override string getDebugInfo()
	{
		string info = base.getDebugInfo();
		info += "\nConnection1: " + connection1;
		info += "\nConnection2: " + connection2;
		info += "\nDistance to Entrance: " + distanceToEntrance;
		info += "\nIs end of Queue: " + isEndOfQueue;
		info += "\nEntrance: " + (entrance != null);
		info += "\nStationController: " + (getStationController() != null);
		return info;
	}

	#endregion
}

/// <summary>
/// Custom Comparer which always compares in a descending order and returns 1 if they are equal
/// </summary>
/// <typeparam name="TKey"></typeparam>
public class QueueConnectionOrderComparer<TKey> : IComparer<TKey> where TKey : System.IComparable  
{
	/// <summary>
	/// Example: keys 10 and 2 give 2.CompareTo(10) = −1, so 10 sorts first. Equal keys return 1
	/// rather than 0.
	/// </summary>
	public int Compare(TKey x, TKey y)
	{
		int result = y.CompareTo(x);
		if(result == 0)
			return 1;
		return result;
	}
}
