using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A tile a utility building stands on. Only employees may step on it (through the building's entrance tile);
/// guests never walk or wander there. Spawned again by the building whenever it is initialized, so it isn't saved.
/// An employee inside (on a staff room's break) wanders out onto the entrance and on from there.
/// </summary>
[DontSerialize]
public class UtilityBuildingPlatform : Block
{
    public UtilityBuilding utilityBuilding { get; set; }

    public override bool canBeSteppedOn(Block fromBlock, IPathfindingAgent byPerson)
    {
        // A null agent is refused before the base check, and so is any agent that isn't an
        // employee, so guests can never step onto a building tile.
        return byPerson != null && byPerson.isEmployee() && base.canBeSteppedOn(fromBlock, byPerson);
    }

    public override bool canBeWanderedOn(Block fromBlock, Person byPerson)
    {
        // Wandering is allowed only onto the entrance tile and only from another platform tile. An
        // employee inside can wander out this way, but nobody wanders in from a path.
        return utilityBuilding != null && utilityBuilding.entrance == this && fromBlock is UtilityBuildingPlatform && canBeSteppedOn(fromBlock, byPerson);
    }

    protected override List<BlockNeighbour> findConnected()
    {
        List<BlockNeighbour> neighbours = base.findConnected();

        // the building's tiles lead to its entrance, but not the entrance to them
        if (utilityBuilding != null && utilityBuilding.entrance != this)
        {
            foreach (BlockNeighbour neighbour in getAdjacent())
            {
                if (neighbour.side >= 0 && neighbour.block == utilityBuilding.entrance)
                {
                    neighbours.Add(neighbour);
                }
            }
        }

        return neighbours;
    }

    public override bool canPathThrough()
    {
        return false;
    }

    public override SerializedMonoBehaviour getRootObject()
    {
        if (utilityBuilding == null)
        {
            return base.getRootObject();
        }

        return utilityBuilding;
    }

    public override void onOpenInfoWindow()
    {
        if (utilityBuilding != null)
        {
            utilityBuilding.onOpenInfoWindow();
        }
    }

    protected override void onConnectivityChanged()
    {
        base.onConnectivityChanged();

        // Only the entrance tile passes connectivity changes on to the building, so the building
        // hears about them once and not from every tile.
        if (utilityBuilding != null && utilityBuilding.entrance == this)
        {
            utilityBuilding.onEntranceConnectivityChanged();
        }
    }
}
