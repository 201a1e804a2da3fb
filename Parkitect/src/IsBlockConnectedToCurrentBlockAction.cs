/*
 * Succeeds when the block under the input key is the person's current block or connected to it. It
 * fails on a missing block or when the person is on no block.
 */
using BehaviourTree;
using UnityEngine;

public class IsBlockConnectedToCurrentBlockAction : BehaviourTree.Node
{
	private string inBlock;
	
	public IsBlockConnectedToCurrentBlockAction(string inBlock)
	{
		this.inBlock = inBlock;
	}
	
	protected override Node.Result run(float deltaTime, DataContext dataContext)
	{
		var person = dataContext.person;
		var targetBlock = dataContext.get<Block>(inBlock);
		
		if (targetBlock == null || (person.currentBlock == null || (targetBlock != person.currentBlock && !person.currentBlock.isConnectedTo(targetBlock)))) {
			return Node.Result.FAILED;
		}
		
		return Node.Result.SUCCESS;
	}
}
