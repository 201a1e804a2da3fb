/// <summary>
/// The tile the park's trash bags end up on (beside the deliveries building, or standing alone where the scenario
/// editor placed one). Bags dropped on it disappear after a while. A standalone dump takes bags from the staff itself.
/// </summary>
public class TrashDump : Block, ITrashBagReceiver
{
    private bool isRegisteredReceiver;

    public override void Initialize()
    {
        base.Initialize();

        // the dump of a deliveries building is not saved: that building's trash chutes and depots bring bags to it
        if (!isPreview && !dontSerialize)
        {
            gameController.park.trashBagReceivers.Add(this);
            isRegisteredReceiver = true;
        }
    }

    public override bool canBeSteppedOn(Block fromBlock, IPathfindingAgent byPerson)
    {
        // Only employees step on it.
        return byPerson != null && byPerson.isEmployee() && base.canBeSteppedOn(fromBlock, byPerson);
    }

    public override bool canBeWanderedOn(Block fromBlock, Person byPerson)
    {
        // Guests never wander onto it, and no way leads through it.
        return false;
    }

    public override bool canPathThrough()
    {
        return false;
    }

    public void onTrashBagReceived(TrashBag trashBag)
    {
        // the bag stays on the dump until it disappears
    }

    public bool canReceiveTrashBag()
    {
        return isRegisteredReceiver;
    }

    public Block getTrashDumpBlock()
    {
        return this;
    }

    protected override void onKill()
    {
        base.onKill();

        // Removed only if it was added, so a preview or unsaved dump is not removed.
        if (isRegisteredReceiver)
        {
            gameController.park.trashBagReceivers.Remove(this);
            isRegisteredReceiver = false;
        }
    }
}
