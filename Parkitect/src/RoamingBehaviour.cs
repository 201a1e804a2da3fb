/*
 * Repeats a cycle: choose a next block, turn it into a walk position, walk there and trigger the
 * long-term plan. A failure switches the person to terrain traversal.
 */
using UnityEngine;

public class RoamingBehaviour : TreeBehaviour
{
	public RoamingBehaviour()
	{
	}

	protected override BehaviourTree.Node setupTree()
	{
		return new BehaviourTree.Loop(new BehaviourTree.Node[]
		{
			new DecideNextWalkToBlockAction("block"),
			new TurnBlockIntoWalkToPositionAction("block", "position"),
			new WalkToPositionAction("position", false),
			new TriggerLongTermPlanAction()
		});
	}

	public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized)
	{
		base.onChangeToThisBehaviour(fromBehaviour, isDeserialized);
		this.person.onMoved();
	}

	protected override void onFailed()
	{
		this.person.instantlyChangeBehaviour<TerrainTraversalBehaviour>();
	}

	public override bool canBeInterrupted()
	{
		return true;
	}

	public override bool isIdleBehaviour()
	{
		return true;
	}

	public override string getDescription()
	{
		return I18N.GetString("Wandering around");
	}
}
