/// <summary>
/// Takes in trash bags, reports whether it can take one, and gives the block used as the dump.
/// </summary>
public interface ITrashBagReceiver
{
	void onTrashBagReceived( TrashBag trashBag );

	bool canReceiveTrashBag();

	Block getTrashDumpBlock();
}
