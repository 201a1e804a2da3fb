using UnityEngine;

/// <summary>
/// A tile a utility building stands on. Only employees may step on it (through the building's entrance tile);
/// guests never walk or wander there. Spawned again by the building whenever it is initialized, so it isn't saved.
/// </summary>
[DontSerialize]
public class UtilityBuildingPlatform : Block
{
    public UtilityBuilding utilityBuilding { get; set; }

    public override bool canBeSteppedOn(Block fromBlock, IPathfindingAgent byPerson)
    {
        return byPerson != null && byPerson.isEmployee() && base.canBeSteppedOn(fromBlock, byPerson);
    }

    public override bool canBeWanderedOn(Block fromBlock, Person byPerson)
    {
        return false;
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

        if (utilityBuilding != null && utilityBuilding.entrance == this)
        {
            utilityBuilding.onEntranceConnectivityChanged();
        }
    }
}
