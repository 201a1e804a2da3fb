/*
 * Adds an item from the data context to the person's inventory, but only within one unit of its
 * pickup position.
 */
using UnityEngine;

public class PickupItemAction : BehaviourTree.Node
{
	protected Item item;

	private string inItem;

	public PickupItemAction(string inItem)
	{
		this.inItem = inItem;
	}

	public override void initialize(BehaviourTree.DataContext dataContext)
	{
		this.item = dataContext.get<Item>(this.inItem);
	}

	protected override BehaviourTree.Node.Result run(float deltaTime, BehaviourTree.DataContext dataContext)
	{
		// The node never moves the person, so it fails when they are too far away.
		if (this.item == null || Vector3.Distance(dataContext.person.cachedTransform.position, this.item.getPickupPosition()) > 1f)
		{
			return BehaviourTree.Node.Result.FAILED;
		}
		// An item already held still succeeds, so repeated runs never add it twice.
		if (!dataContext.person.isInInventory(this.item))
		{
			dataContext.person.addToInventory(this.item);
		}
		return BehaviourTree.Node.Result.SUCCESS;
	}
}
