using UnityEngine;

/// <summary>
/// Makes the person toss an item they carry onto the block they stand on (a trash bag onto the trash dump); the toss
/// itself happens on the main thread. Fails when the person doesn't carry the item (anymore).
/// </summary>
public class TossItemAction : BehaviourTree.Node
{
    private string inItem;

    private Vector3 rotationAxis;

    public TossItemAction(string inItem, Vector3 rotationAxis)
    {
        this.inItem = inItem;
        this.rotationAxis = rotationAxis;
    }

    protected override BehaviourTree.Node.Result run(float deltaTime, BehaviourTree.DataContext dataContext)
    {
        Person person = dataContext.person;
        Item item = dataContext.get<Item>(inItem);

        // The toss runs later on the main thread, so the item must still be carried and the person
        // must be on a block now.
        if (item == null || !person.isInInventory(item) || person.currentBlock == null)
        {
            return BehaviourTree.Node.Result.FAILED;
        }

        ExecuteOnMainThread.add<ActionTossItem>().set(person, item, rotationAxis);
        // Succeeds once queued, before the toss happens.
        return BehaviourTree.Node.Result.SUCCESS;
    }
}
