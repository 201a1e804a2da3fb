/*
 * Walks a person back to the block they came from. When no previous block is known it takes the
 * block one unit behind them. It fails to roaming if their current block isn't connected to that
 * block.
 */
using System;
using UnityEngine;

public class TurnAroundBehaviour : TreeBehaviour
{
    [NonSerialized, Serialized]
    private Block walkToBlock = null;

    protected override BehaviourTree.Node setupTree()
    {
        return new BehaviourTree.Sequence(
            new TurnBlockIntoWalkToPositionAction("block", "position"),
            new WalkToPositionAction("position")
        );
    }

    protected override void Initialize(bool isDeserialized)
    {
        base.Initialize(isDeserialized);

        // The target is chosen only on a fresh start; a restored behaviour reuses the serialized
        // walkToBlock.
        if (!isDeserialized)
        {
            this.walkToBlock = this.person.previousBlock;
            if (this.walkToBlock == null)
            {
                this.walkToBlock = this.gameController.park.blockData.getBlock(this.person.cachedTransform.position - this.person.cachedTransform.forward);
            }
            if (this.person.currentBlock != null && !this.person.currentBlock.isConnectedTo(this.walkToBlock))
            {
                this.onFailed();
                return;
            }
        }

        this.dataContext.set("block", this.walkToBlock);
    }

    public override string getDescription()
    {
        return I18N.GetString("Wandering around");
    }
}
