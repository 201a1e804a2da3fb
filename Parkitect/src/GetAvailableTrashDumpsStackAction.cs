/*
 * Gathers the dump blocks of trash-bag receivers that can take a bag and that employees can reach
 * from the person. It outputs them as a stack with the nearest on top, and fails if there are
 * none.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using BehaviourTree;

public class GetAvailableTrashDumpsStackAction : BehaviourTree.Node
{
	private string outStack;

	private List<Block> availableBlocks = new List<Block>();
	/// <summary>
	/// The same stack instance is stored in the data context and cleared on the next run.
	/// </summary>
	private Stack<Block> resultStack = new Stack<Block>();
	
	public GetAvailableTrashDumpsStackAction(string outStack)
	{
		this.outStack = outStack;
	}
	
	protected override Node.Result run(float deltaTime, DataContext dataContext)
	{
		availableBlocks.Clear();
		resultStack.Clear();

		foreach (ITrashBagReceiver trashBagReceiver in dataContext.gameController.park.trashBagReceivers) {
			if (!trashBagReceiver.canReceiveTrashBag()) {
				continue;
			}

			if (!ConnectivityMapper.Instance.canReachEmployees(dataContext.person.cachedTransform.position, trashBagReceiver.getTrashDumpBlock().centerPosition)) {
				continue;
			}
			
			availableBlocks.Add(trashBagReceiver.getTrashDumpBlock());
		}

		if (availableBlocks.Count <= 0) {
			return Node.Result.FAILED;
		}

		// sort descending by distance
		availableBlocks.Sort((x, y) => Vector3.Distance(dataContext.person.currentPosition, y.centerPosition).CompareTo(Vector3.Distance(dataContext.person.currentPosition, x.centerPosition)));

		// After sorting farthest first, pushing in order leaves the nearest on top. For distances
		// 5, 3 and 1, the first Pop returns the block at distance 1.
		foreach (Block scoopBlock in availableBlocks) {
			resultStack.Push(scoopBlock);
		}

		dataContext.set(outStack, resultStack);
		
		return Node.Result.SUCCESS;
	}
}
